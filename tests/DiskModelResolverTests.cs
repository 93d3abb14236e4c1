/*
 * Pins down how DiskModelResolver.Resolve picks a disk model from a hardware name, a display name,
 * a reported product, a vendor and a probe name. With a plain probe the trimmed hardware name
 * wins, and the display name stands in when the hardware name is generic or a device path. A RAID
 * probe, matched here case-insensitively after trimming, accepts only a name that goes beyond the
 * reported product or has vendor evidence. Each rejection carries its own reason code.
 */
using Xunit;

public class DiskModelResolverTests
{
    [Theory]
    [InlineData("  WDC WD10EZEX-08WN4A0 ", "Disk drive", "WDC WD10EZEX-08WN4A0", "hardwareName", "available", "OK")]
    [InlineData("Generic NVMe Disk", " Samsung SSD 980 ", "Samsung SSD 980", "displayName", "available", "LHM_DISPLAY_NAME_FALLBACK")]
    [InlineData(@"\\.\PhysicalDrive1", "Samsung SSD 980", "Samsung SSD 980", "displayName", "available", "LHM_DISPLAY_NAME_FALLBACK")]
    [InlineData("", "Unknown", null, "none", "unavailable", "LHM_DISK_MODEL_UNAVAILABLE")]
    public void PlainProbePrefersHardwareNameThenDisplayName(
        string hardwareName,
        string displayName,
        string? expectedModel,
        string expectedSource,
        string expectedState,
        string expectedReason)
    {
        // Empty product and vendor leave only the two names to choose from; in the last row
        // "Unknown" counts as no model.
        var selection = DiskModelResolver.Resolve(hardwareName, displayName, "", "", "WmiProbe");

        Assert.Equal(expectedModel, selection.Model);
        Assert.Equal(expectedSource, selection.Source);
        Assert.Equal(expectedState, selection.State);
        Assert.Equal(expectedReason, selection.ReasonCode);
    }

    [Theory]
    [InlineData("SSD 980 PRO", "Samsung SSD 980 PRO", "Samsung SSD 980 PRO", "displayName", "LHM_RAID_DISPLAY_NAME_SELECTED")]
    [InlineData("Samsung SSD 980 PRO", "SSD 980 PRO", "Samsung SSD 980 PRO", "hardwareName", "LHM_RAID_REPORTED_MODEL_SELECTED")]
    [InlineData("SSD 980 PRO", "RAID Volume", null, "none", "LHM_RAID_DISPLAY_NAME_REJECTED_GENERIC")]
    [InlineData("SSD 980 PRO", "NVMe Samsung", null, "none", "LHM_RAID_DISPLAY_NAME_REJECTED_VENDOR_ONLY")]
    [InlineData("SSD 980 PRO", "SSD-980 PRO", null, "none", "LHM_RAID_DISPLAY_NAME_REJECTED_PROXY")]
    [InlineData("SSD 980 PRO", "", null, "none", "LHM_RAID_REPORTED_MODEL_REJECTED_PROXY")]
    public void RaidProbeRejectsProxyAndVendorOnlyNames(
        string hardwareName,
        string displayName,
        string? expectedModel,
        string expectedSource,
        string expectedReason)
    {
        // The reported product SSD 980 PRO acts as a proxy: a name equal to it or a near copy like
        // SSD-980 PRO is rejected, while one that adds the vendor is kept.
        var selection = DiskModelResolver.Resolve(hardwareName, displayName, "SSD 980 PRO", "SAMSUNG", " raidprobe ");

        Assert.Equal(expectedModel, selection.Model);
        Assert.Equal(expectedSource, selection.Source);
        Assert.Equal(expectedModel is null ? "unavailable" : "available", selection.State);
        Assert.Equal(expectedReason, selection.ReasonCode);
    }

    [Theory]
    [InlineData("Crucial P5 Plus", "Micron", true)]
    [InlineData("WesternDigital SN770", "Western Digital", true)]
    [InlineData("SWDS500", "WD", false)]
    [InlineData("FURY Renegade", "Kingston Fury", false)]
    [InlineData("ACME X1", "ACME Storage", true)]
    [InlineData("Storage X1", "ACME Storage", false)]
    [InlineData("Crucial P5 Plus", "", false)]
    public void RaidProductCopyIsTrustedOnlyWithVendorEvidence(string name, string vendorName, bool trusted)
    {
        // Name, display name and product are the same, so vendor evidence decides. The rows accept
        // the vendor's first word, that word with spaces dropped, or Crucial for Micron. They
        // reject an abbreviation inside a word, a later vendor word, and a missing vendor.
        var selection = DiskModelResolver.Resolve(name, name, name, vendorName, "RaidProbe");

        Assert.Equal(trusted ? name : null, selection.Model);
        Assert.Equal(
            trusted ? "LHM_RAID_DISPLAY_NAME_SELECTED" : "LHM_RAID_DISPLAY_NAME_REJECTED_PROXY",
            selection.ReasonCode);
    }
}
