/// <summary>
/// Immutable data describing a disk's selected capacity, holding numeric and text forms of the
/// chosen and raw sizes with source, state, correction flag and reason code; the three NVMe text
/// fields default to null.
/// </summary>
internal sealed record DiskCapacitySelection(
    long? SizeBytes,
    string? SizeBytesText,
    long? RawSizeBytes,
    string? RawSizeBytesText,
    string CapacitySource,
    string State,
    bool CorrectionApplied,
    string ReasonCode,
    string? NamespaceBlockCountText = null,
    string? LbaDataSizeExponentText = null,
    string? LogicalBlockSizeBytesText = null);

/// <summary>
/// Result of an NVMe namespace capacity lookup, with a success flag, byte size, block count, LBA
/// data size exponent and logical block size.
/// </summary>
internal sealed record NvmeNamespaceCapacityResolution(
    bool Success,
    ulong SizeBytes,
    ulong NamespaceBlockCount,
    byte LbaDataSizeExponent,
    ulong LogicalBlockSizeBytes)
{
    /// <summary>
    /// Shared failure value: Success is false and every numeric field is zero, and each access
    /// returns the same instance.
    /// </summary>
    internal static NvmeNamespaceCapacityResolution Invalid { get; } = new(false, 0, 0, 0, 0);
}
