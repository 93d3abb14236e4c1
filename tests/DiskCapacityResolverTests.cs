/*
 * Pins down how DiskCapacityResolver.Resolve turns a raw size text, a source label, Identify
 * Namespace bytes and two block counts into a capacity record. Every test builds its namespace
 * bytes through NamespaceData and asserts the record's sizes, texts, state and reason code. For a
 * non-namespace source the tests check parsing and the JSON-safe ceiling. For NVMe sources they
 * check the blocks × 2^exponent recomputation from the format FLBAS picks, block-count fallback,
 * and bad data keeping the raw size.
 */
using Xunit;

public class DiskCapacityResolverTests
{
    private const string RawBlocks = "1953525168";

    /// <summary>
    /// Identify Namespace data whose FLBAS picks format 1, cut to the given length; format 0 holds
    /// a decoy exponent of 12.
    /// </summary>
    private static byte[] NamespaceData(byte exponent, int length = 4096, byte flbas = 1)
    {
        // Offsets follow the NVMe Identify Namespace layout: FLBAS at byte 26, then four-byte LBA
        // format entries from byte 128 with the size exponent in byte 2, so format 1's exponent
        // sits at 134. Resizing after filling lets a length such as 132 drop that byte.
        var data = new byte[4096];
        data[26] = flbas;
        data[128 + 2] = 12;
        data[132 + 2] = exponent;
        Array.Resize(ref data, length);
        return data;
    }

    [Theory]
    [InlineData("500107862016", 500107862016L, "available", "OK")]
    [InlineData("abc", null, "unavailable", "LHM_DISK_CAPACITY_UNAVAILABLE")]
    [InlineData("0", null, "unavailable", "LHM_DISK_CAPACITY_UNAVAILABLE")]
    [InlineData("9007199254740992", null, "unavailable", "LHM_DISK_CAPACITY_EXCEEDS_CONTRACT_RANGE")]
    public void RawSizeIsKeptWithinJsonSafeRange(string text, long? expectedSize, string expectedState, string expectedReason)
    {
        // The source is not a namespace one, so the expected size is the parsed text itself;
        // 9007199254740992 is 2^53, one past the largest integer a JSON double holds exactly.
        var selection = DiskCapacityResolver.Resolve(text, "ATA Identify Device", NamespaceData(9), 5, 5);

        Assert.Equal(expectedSize, selection.SizeBytes);
        Assert.Equal(expectedSize, selection.RawSizeBytes);
        Assert.Equal(expectedState, selection.State);
        Assert.Equal(expectedReason, selection.ReasonCode);
        Assert.False(selection.CorrectionApplied);
    }

    [Fact]
    public void NamespaceSizeIsRecomputedFromLbaFormat()
    {
        // Worked number: 1953525168 blocks × 2^9 = 1000204886016 bytes, while RawSizeBytes keeps
        // the raw text's value.
        var selection = DiskCapacityResolver.Resolve(RawBlocks, "NVMe Namespace Size", NamespaceData(9), null, 1953525168);

        Assert.Equal(1000204886016L, selection.SizeBytes);
        Assert.Equal("1000204886016", selection.SizeBytesText);
        Assert.Equal(1953525168L, selection.RawSizeBytes);
        Assert.Equal("available", selection.State);
        Assert.True(selection.CorrectionApplied);
        Assert.Equal("LHM_NVME_LBAF_OFFSET_CORRECTED", selection.ReasonCode);
        Assert.Equal(RawBlocks, selection.NamespaceBlockCountText);
        Assert.Equal("9", selection.LbaDataSizeExponentText);
        Assert.Equal("512", selection.LogicalBlockSizeBytesText);
    }

    [Fact]
    public void FlbasBitsFiveAndSixPickHighLbaFormat()
    {
        // FLBAS 0x21 picks format 17; formats 0 and 1 hold the decoy exponent 12.
        var data = NamespaceData(12, flbas: 0x21);
        // FLBAS 0x21 has low nibble 1 and bits 5–6 equal to 1, giving format (1 << 4) | 1 = 17,
        // whose exponent is at byte 128 + 68 + 2 = 198.
        data[128 + 17 * 4 + 2] = 9;

        var selection = DiskCapacityResolver.Resolve(RawBlocks, "NVMe Namespace Size", data, null, 1953525168);

        Assert.Equal(1000204886016L, selection.SizeBytes);
    }

    [Theory]
    [InlineData("NVMe Namespace Capacity", 100UL, 200UL, "100")]
    [InlineData("NVMe Namespace Size", 100UL, 200UL, "200")]
    [InlineData("NVMe Namespace Capacity", 0UL, 200UL, "200")]
    [InlineData("NVMe Namespace Size", 100UL, null, "100")]
    public void SourcePicksBlockCountWithFallback(string source, ulong? capacity, ulong? size, string expectedBlocks)
    {
        // Each source names its preferred count; a zero or null count falls back to the other one.
        var selection = DiskCapacityResolver.Resolve(RawBlocks, source, NamespaceData(9), capacity, size);

        Assert.Equal(expectedBlocks, selection.NamespaceBlockCountText);
    }

    [Theory]
    [InlineData(0, 1, 9, 100UL)]
    [InlineData(132, 1, 9, 100UL)]
    [InlineData(4096, 0x11, 9, 100UL)]
    [InlineData(4096, 1, 8, 100UL)]
    [InlineData(4096, 1, 32, 100UL)]
    [InlineData(4096, 1, 9, 0UL)]
    [InlineData(4096, 1, 31, 8589934592UL)]
    public void InvalidNamespaceDataKeepsRawSize(int length, byte flbas, byte exponent, ulong blocks)
    {
        // Each row breaks one input: no data, data cut before byte 134, FLBAS with bit 4 set,
        // exponent 8 or 32, zero blocks, or 2^33 blocks × 2^31 bytes = 2^64, past the ulong range.
        var selection = DiskCapacityResolver.Resolve(
            RawBlocks,
            "NVMe Namespace Size",
            NamespaceData(exponent, length, flbas),
            null,
            blocks);

        Assert.Null(selection.SizeBytes);
        Assert.Equal(1953525168L, selection.RawSizeBytes);
        Assert.Equal("unavailable", selection.State);
        Assert.Equal("LHM_NVME_NAMESPACE_CAPACITY_INVALID", selection.ReasonCode);
    }

    [Fact]
    public void NamespaceSizeAboveJsonSafeRangeKeepsExactText()
    {
        // 2^45 blocks × 512 = 2^54 bytes, too large for SizeBytes, yet the exact figure stays in
        // SizeBytesText.
        var selection = DiskCapacityResolver.Resolve(RawBlocks, "NVMe Namespace Size", NamespaceData(9), null, 1UL << 45);

        Assert.Null(selection.SizeBytes);
        Assert.Equal("18014398509481984", selection.SizeBytesText);
        Assert.Equal("unavailable", selection.State);
        Assert.True(selection.CorrectionApplied);
        Assert.Equal("LHM_DISK_CAPACITY_EXCEEDS_CONTRACT_RANGE", selection.ReasonCode);
    }
}
