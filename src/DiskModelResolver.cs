/*
 * Chooses a disk's model string from the hardware name and display name reported by a probe, and
 * records which source won, an availability state and a reason code. Outside the RAID probe
 * strategy, the hardware name wins when it is not a placeholder, and the display name is the
 * fallback. Under the RAID strategy, a candidate must also not just repeat the vendor name, and a
 * repeat of the product name is accepted only with vendor evidence. These comparisons run after
 * leading bus words are stripped and the text is folded to uppercase alphanumeric words. When
 * nothing qualifies, the same checks are run again in order to name the failure reason.
 */
using System.Text.RegularExpressions;

internal static class DiskModelResolver
{
    /// <summary>
    /// VendorAliases are matched against the vendor name to pick an identity. Its ModelAliases are
    /// then searched for in the model candidate, so one vendor spelling can vouch for several brand
    /// spellings; for example, the MICRON identity also accepts CRUCIAL.
    /// </summary>
    private sealed record VendorIdentityDefinition(
        string Key,
        string[] VendorAliases,
        string[] ModelAliases);

    /// <summary>
    /// Matched case-insensitively against the whole trimmed candidate, so only exact names are
    /// rejected; "Generic NVMe Disk 2" still counts as a model.
    /// </summary>
    private static readonly HashSet<string> GenericDiskModelNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Disk Device",
        "Generic Disk",
        "Generic NVMe Disk",
        "NVMe Drive",
        "RAID Volume",
        "SCSI Disk Device"
    };

    /// <summary>
    /// Ordinal comparison is enough because tokens are upper-cased by NormalizeForComparison before
    /// lookup. These words are dropped from a vendor name before its remaining tokens are used as
    /// evidence, so "Phison Electronics Corp" contributes only PHISON.
    /// </summary>
    private static readonly HashSet<string> GenericVendorWords = new(StringComparer.Ordinal)
    {
        "CO",
        "CORP",
        "CORPORATION",
        "DEVICE",
        "DEVICES",
        "DIGITAL",
        "ELECTRONICS",
        "INC",
        "LIMITED",
        "LTD",
        "SEMICONDUCTOR",
        "SEMICONDUCTORS",
        "STORAGE",
        "TECHNOLOGIES",
        "TECHNOLOGY"
    };

    /// <summary>
    /// Order matters: the first identity whose vendor alias matches decides the result, and later
    /// identities and the distinctive-word fallback are never tried.
    /// </summary>
    private static readonly VendorIdentityDefinition[] VendorIdentityDefinitions =
    [
        new VendorIdentityDefinition("WD", ["WD", "WDC", "WESTERN DIGITAL"], ["WD", "WDC", "WESTERN DIGITAL"]),
        new VendorIdentityDefinition("SAMSUNG", ["SAMSUNG", "SAMSUNG ELECTRONICS"], ["SAMSUNG"]),
        new VendorIdentityDefinition("SEAGATE", ["SEAGATE", "SEAGATE TECHNOLOGY"], ["SEAGATE"]),
        new VendorIdentityDefinition("TOSHIBA", ["TOSHIBA"], ["TOSHIBA"]),
        new VendorIdentityDefinition("KIOXIA", ["KIOXIA"], ["KIOXIA"]),
        new VendorIdentityDefinition("KINGSTON", ["KINGSTON"], ["KINGSTON"]),
        new VendorIdentityDefinition("MICRON", ["MICRON", "CRUCIAL"], ["MICRON", "CRUCIAL"]),
        new VendorIdentityDefinition("SK_HYNIX", ["SK HYNIX", "SKHYNIX", "HYNIX"], ["SK HYNIX", "SKHYNIX", "HYNIX"]),
        new VendorIdentityDefinition("INTEL", ["INTEL"], ["INTEL"]),
        new VendorIdentityDefinition("SANDISK", ["SANDISK"], ["SANDISK"]),
        new VendorIdentityDefinition("SOLIDIGM", ["SOLIDIGM"], ["SOLIDIGM"]),
        new VendorIdentityDefinition("ADATA", ["ADATA"], ["ADATA"]),
        new VendorIdentityDefinition("LEXAR", ["LEXAR"], ["LEXAR"])
    ];

    internal static DiskModelSelection Resolve(
        string hardwareName,
        string displayName,
        string productName,
        string vendorName,
        string probeStrategy)
    {
        // Every input is trimmed once, and these trimmed forms are what the selection records as
        // the reported values.
        var model = hardwareName.Trim();
        var display = displayName.Trim();
        var product = productName.Trim();
        var vendor = vendorName.Trim();
        var strategy = probeStrategy.Trim();

        // Matched case-insensitively after trimming, so " raidprobe " also takes the RAID path.
        if (strategy.Equals("RaidProbe", StringComparison.OrdinalIgnoreCase))
        {
            // The display name is preferred for RAID. It is rejected when it equals the vendor
            // name, or when it repeats the product name without naming the vendor.
            if (IsMeaningfulModel(display) &&
                !IsVendorOnlyModel(display, vendor) &&
                !IsUnverifiedRaidDisplayProxy(display, product, vendor))
            {
                return CreateSelection(
                    display,
                    model,
                    display,
                    product,
                    vendor,
                    strategy,
                    "displayName",
                    "available",
                    "LHM_RAID_DISPLAY_NAME_SELECTED");
            }

            // The hardware name is the second choice. If it equals the product name, it is
            // accepted only when the display name matches it and it contains vendor evidence.
            if (IsMeaningfulModel(model) &&
                !IsVendorOnlyModel(model, vendor) &&
                !IsRaidProxyProductName(model, product, display, vendor))
            {
                return CreateSelection(
                    model,
                    model,
                    display,
                    product,
                    vendor,
                    strategy,
                    "hardwareName",
                    "available",
                    "LHM_RAID_REPORTED_MODEL_SELECTED");
            }

            return CreateSelection(
                null,
                model,
                display,
                product,
                vendor,
                strategy,
                "none",
                "unavailable",
                ResolveRaidModelFailureReason(model, display, product, vendor));
        }

        // Non-RAID probes skip the vendor and proxy checks, so any non-placeholder hardware name
        // wins.
        if (IsMeaningfulModel(model))
        {
            return CreateSelection(
                model,
                model,
                display,
                product,
                vendor,
                strategy,
                "hardwareName",
                "available",
                "OK");
        }

        // The display name is used only when the hardware name is a placeholder or blank.
        if (IsMeaningfulModel(display))
        {
            return CreateSelection(
                display,
                model,
                display,
                product,
                vendor,
                strategy,
                "displayName",
                "available",
                "LHM_DISPLAY_NAME_FALLBACK");
        }

        return CreateSelection(
            null,
            model,
            display,
            product,
            vendor,
            strategy,
            "none",
            "unavailable",
            "LHM_DISK_MODEL_UNAVAILABLE");
    }

    /// <summary>
    /// Trims again because callers may pass untrimmed text. A prefix test is used for device paths
    /// so that every drive number, such as \\.\PhysicalDrive0, is rejected.
    /// </summary>
    internal static bool IsMeaningfulModel(string value)
    {
        var candidate = value.Trim();
        return !string.IsNullOrWhiteSpace(candidate) &&
               !GenericDiskModelNames.Contains(candidate) &&
               !candidate.Equals("Unknown", StringComparison.OrdinalIgnoreCase) &&
               !candidate.Equals("Unknown Disk", StringComparison.OrdinalIgnoreCase) &&
               !candidate.Equals("Disk drive", StringComparison.OrdinalIgnoreCase) &&
               !candidate.StartsWith(@"\\.\PhysicalDrive", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A non-blank display name that reaches this method has already failed one of the three
    /// display checks, so it always yields a display reason. The reported-model reason is reached
    /// only when the display name is blank.
    /// </summary>
    private static string ResolveRaidModelFailureReason(
        string reportedModel,
        string displayName,
        string productName,
        string vendorName)
    {
        // A blank display name is excluded here so that a missing name is not reported as a
        // generic one.
        if (!string.IsNullOrWhiteSpace(displayName) && !IsMeaningfulModel(displayName))
        {
            return "LHM_RAID_DISPLAY_NAME_REJECTED_GENERIC";
        }

        if (IsVendorOnlyModel(displayName, vendorName))
        {
            return "LHM_RAID_DISPLAY_NAME_REJECTED_VENDOR_ONLY";
        }

        if (IsUnverifiedRaidDisplayProxy(displayName, productName, vendorName))
        {
            return "LHM_RAID_DISPLAY_NAME_REJECTED_PROXY";
        }

        if (IsRaidProxyProductName(reportedModel, productName, displayName, vendorName))
        {
            return "LHM_RAID_REPORTED_MODEL_REJECTED_PROXY";
        }

        return "LHM_DISK_MODEL_UNAVAILABLE";
    }

    /// <summary>
    /// Returns true when the candidate equals the product name and cannot be verified as a real
    /// model name.
    /// </summary>
    private static bool IsRaidProxyProductName(
        string candidate,
        string productName,
        string displayName,
        string vendorName)
    {
        var normalizedCandidate = NormalizeForComparison(candidate);
        var normalizedProduct = NormalizeForComparison(productName);
        // A candidate that differs from the product name, or an empty name on either side, is
        // never treated as a proxy.
        if (normalizedCandidate.Length == 0 ||
            normalizedProduct.Length == 0 ||
            !normalizedCandidate.Equals(normalizedProduct, StringComparison.Ordinal))
        {
            return false;
        }

        // For example, model "Samsung SSD 980", product "SAMSUNG SSD 980", display
        // "Samsung-SSD-980" and vendor "Samsung Electronics" all normalize alike. The vendor maps
        // to SAMSUNG and the model contains SAMSUNG, so the model is not a proxy.
        var normalizedDisplay = NormalizeForComparison(displayName);
        return normalizedDisplay.Length == 0 ||
               !normalizedDisplay.Equals(normalizedCandidate, StringComparison.Ordinal) ||
               !ContainsVendorEvidence(candidate, vendorName);
    }

    /// <summary>
    /// An empty display name is never a proxy, because its normalized form must be non-empty to
    /// match.
    /// </summary>
    private static bool IsUnverifiedRaidDisplayProxy(
        string displayName,
        string productName,
        string vendorName)
    {
        var normalizedDisplay = NormalizeForComparison(displayName);
        var normalizedProduct = NormalizeForComparison(productName);
        return normalizedDisplay.Length > 0 &&
               normalizedDisplay.Equals(normalizedProduct, StringComparison.Ordinal) &&
               !ContainsVendorEvidence(displayName, vendorName);
    }

    private static bool ContainsVendorEvidence(string candidate, string vendorName)
    {
        var normalizedCandidate = NormalizeForComparison(RemoveBusPrefixes(candidate));
        var normalizedVendorName = NormalizeForComparison(RemoveBusPrefixes(vendorName));
        // Without a vendor name there is nothing to look for, so the candidate has no evidence.
        if (string.IsNullOrWhiteSpace(normalizedVendorName))
        {
            return false;
        }

        // The first identity whose vendor alias matches decides the answer. With vendor "WDC" and
        // candidate "SANDISK SSD", the WD identity is chosen, none of its model aliases appear,
        // and the result is false without trying SANDISK.
        foreach (var identity in VendorIdentityDefinitions)
        {
            if (identity.VendorAliases.Any(alias => ContainsIdentityAlias(normalizedVendorName, alias)))
            {
                return identity.ModelAliases.Any(alias =>
                    ContainsIdentityAlias(normalizedCandidate, alias));
            }
        }

        // Unknown vendors fall back to their distinctive words of two or more characters; "Phison
        // Electronics" yields PHISON, which matches "PHISON E12".
        var distinctiveVendorTokens = normalizedVendorName
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(token => token.Length >= 2 && !GenericVendorWords.Contains(token))
            .ToArray();

        return distinctiveVendorTokens.Any(token => ContainsIdentityAlias(normalizedCandidate, token));
    }

    private static bool ContainsIdentityAlias(string normalizedValue, string alias)
    {
        var normalizedAlias = NormalizeForComparison(alias);
        if (normalizedValue.Length == 0 || normalizedAlias.Length == 0)
        {
            return false;
        }

        // Padding both sides with spaces makes this a whole-word match, so alias WD matches "WD
        // BLUE" but not "WDBLUE".
        if ((" " + normalizedValue + " ").Contains(
            " " + normalizedAlias + " ",
            StringComparison.Ordinal))
        {
            return true;
        }

        // Space-insensitive match, so alias "SK HYNIX" matches "SKHYNIX P41". Aliases shorter than
        // three compact characters are excluded, which stops WD from matching inside other words.
        var compactValue = normalizedValue.Replace(" ", string.Empty, StringComparison.Ordinal);
        var compactAlias = normalizedAlias.Replace(" ", string.Empty, StringComparison.Ordinal);
        return compactAlias.Length >= 3 &&
               compactValue.Contains(compactAlias, StringComparison.Ordinal);
    }

    /// <summary>
    /// For example, "NVMe Samsung" and vendor "SAMSUNG" both become SAMSUNG, so the candidate names
    /// only the vendor. An empty string on either side returns false.
    /// </summary>
    private static bool IsVendorOnlyModel(string candidate, string vendorName)
    {
        var normalizedCandidate = NormalizeForComparison(RemoveBusPrefixes(candidate));
        var normalizedVendor = NormalizeForComparison(RemoveBusPrefixes(vendorName));
        return normalizedCandidate.Length > 0 &&
               normalizedVendor.Length > 0 &&
               normalizedCandidate.Equals(normalizedVendor, StringComparison.Ordinal);
    }

    private static string RemoveBusPrefixes(string value)
    {
        var cleaned = value.Trim();
        // Loops so that stacked prefixes are all removed; "RAID NVMe X" becomes "X". Whitespace
        // must follow the prefix, so a bare "NVMe" is kept.
        while (Regex.IsMatch(cleaned, @"^(?:NVMe|SATA|ATA|SCSI|RAID)\s+", RegexOptions.IgnoreCase))
        {
            cleaned = Regex.Replace(
                cleaned,
                @"^(?:NVMe|SATA|ATA|SCSI|RAID)\s+",
                string.Empty,
                RegexOptions.IgnoreCase).Trim();
        }

        return cleaned;
    }

    private static string NormalizeForComparison(string value)
    {
        // Runs of non-alphanumerics become single spaces, and the result is trimmed and
        // upper-cased; "Samsung_SSD-980 " becomes "SAMSUNG SSD 980".
        return Regex.Replace(Regex.Replace(value.Trim(), @"[^A-Za-z0-9]+", " "), @"\s+", " ")
            .Trim()
            .ToUpperInvariant();
    }

    /// <summary>
    /// Callers pass a null model only together with source "none" and state "unavailable".
    /// </summary>
    private static DiskModelSelection CreateSelection(
        string? model,
        string reportedModel,
        string displayName,
        string productName,
        string vendorName,
        string probeStrategy,
        string source,
        string state,
        string reasonCode)
    {
        return new DiskModelSelection(
            model,
            reportedModel,
            displayName,
            productName,
            vendorName,
            probeStrategy,
            source,
            state,
            reasonCode);
    }
}
