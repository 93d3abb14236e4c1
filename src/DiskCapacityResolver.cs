using System.Globalization;

internal static class DiskCapacityResolver
{
    private const int MinimumNvmeLbaDataSizeExponent = 9;
    private const int MaximumNvmeLbaDataSizeExponent = 31;
    /// <summary>
    /// 2^53 - 1, the largest integer a JSON number holds exactly as a double.
    /// </summary>
    private const ulong MaximumJsonSafeInteger = 9007199254740991UL;

    internal static DiskCapacitySelection Resolve(
        string? rawSizeBytesText,
        string capacitySource,
        byte[] namespaceData,
        ulong? namespaceCapacity,
        ulong? namespaceSize)
    {
        // Unparsable, negative or zero text all become null, so a zero size reads as unavailable.
        var rawSizeBytes = rawSizeBytesText is not null &&
                           ulong.TryParse(rawSizeBytesText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedSize) &&
                           parsedSize > 0
            ? (ulong?)parsedSize
            : null;
        // The checked cast cannot throw, because the range test keeps the value within long.
        var rawContractSize = rawSizeBytes is > 0 and <= MaximumJsonSafeInteger
            ? (long?)checked((long)rawSizeBytes.Value)
            : null;

        // Only NVMe namespace sources are recomputed from the LBA format; any other source uses
        // the raw size as given.
        if (!capacitySource.StartsWith("NVMe Namespace", StringComparison.OrdinalIgnoreCase))
        {
            if (rawSizeBytes > MaximumJsonSafeInteger)
            {
                return new DiskCapacitySelection(
                    null,
                    rawSizeBytesText,
                    null,
                    rawSizeBytesText,
                    capacitySource,
                    "unavailable",
                    false,
                    "LHM_DISK_CAPACITY_EXCEEDS_CONTRACT_RANGE");
            }

            return new DiskCapacitySelection(
                rawContractSize,
                rawSizeBytesText,
                rawContractSize,
                rawSizeBytesText,
                capacitySource,
                rawContractSize.HasValue ? "available" : "unavailable",
                false,
                rawContractSize.HasValue ? "OK" : "LHM_DISK_CAPACITY_UNAVAILABLE");
        }

        var namespaceResolution = ResolveNamespaceCapacity(
            capacitySource,
            namespaceData,
            namespaceCapacity,
            namespaceSize);

        if (!namespaceResolution.Success)
        {
            // The Identify Namespace result is an untrusted hardware response, not a
            // capacity corruption signal. When NVMe sizes are in blocks, an invalid LBAF or
            // overflowing byte conversion must not suppress the otherwise valid raw block count.
            return new DiskCapacitySelection(
                null,
                null,
                rawContractSize,
                rawSizeBytesText,
                capacitySource,
                "unavailable",
                false,
                "LHM_NVME_NAMESPACE_CAPACITY_INVALID");
        }

        if (namespaceResolution.SizeBytes > MaximumJsonSafeInteger)
        {
            // Exact multi-exabyte capacities can exceed the JSON-safe .NET long, so the byte
            // result and raw NSZE/NCAP text must retain their larger unsigned64 precision.
            return new DiskCapacitySelection(
                null,
                namespaceResolution.SizeBytes.ToString(CultureInfo.InvariantCulture),
                rawContractSize,
                rawSizeBytesText,
                capacitySource,
                "unavailable",
                true,
                "LHM_DISK_CAPACITY_EXCEEDS_CONTRACT_RANGE",
                namespaceResolution.NamespaceBlockCount.ToString(CultureInfo.InvariantCulture),
                namespaceResolution.LbaDataSizeExponent.ToString(CultureInfo.InvariantCulture),
                namespaceResolution.LogicalBlockSizeBytes.ToString(CultureInfo.InvariantCulture));
        }

        // Cannot overflow; the value was just shown to be at most 2^53 - 1.
        var resolvedBytes = checked((long)namespaceResolution.SizeBytes);
        return new DiskCapacitySelection(
            resolvedBytes,
            resolvedBytes.ToString(CultureInfo.InvariantCulture),
            rawContractSize,
            rawSizeBytesText,
            capacitySource,
            "available",
            true,
            "LHM_NVME_LBAF_OFFSET_CORRECTED",
            namespaceResolution.NamespaceBlockCount.ToString(CultureInfo.InvariantCulture),
            namespaceResolution.LbaDataSizeExponent.ToString(CultureInfo.InvariantCulture),
            namespaceResolution.LogicalBlockSizeBytes.ToString(CultureInfo.InvariantCulture));
    }

    private static NvmeNamespaceCapacityResolution ResolveNamespaceCapacity(
        string capacitySource,
        byte[] namespaceData,
        ulong? namespaceCapacity,
        ulong? namespaceSize)
    {
        // The LBA format table starts at byte 128, so format entry 0 needs at least 132 bytes.
        if (namespaceData.Length < 132)
        {
            return NvmeNamespaceCapacityResolution.Invalid;
        }

        var flbasValue = namespaceData[26];
        // Bit 4 of FLBAS is set for extended, metadata-bearing layouts, where
        // blocks-times-size is not the data capacity, so those are rejected.
        var namespaceUsesExtendedLba = (flbasValue & 0x10) != 0;
        // Bits 0-3 are the low and bits 5-6 the high bits of the format index.
        var formattedLbaIndex = (flbasValue & 0x0F) | ((flbasValue & 0x60) >> 1);
        // Each LBA format descriptor is 4 bytes; index 3 gives offset 140, and the data-size
        // exponent sits at byte 2 of the entry.
        var lbaFormatOffset = 128 + formattedLbaIndex * 4;
        if (namespaceUsesExtendedLba ||
            lbaFormatOffset < 128 ||
            lbaFormatOffset + 4 > namespaceData.Length)
        {
            return NvmeNamespaceCapacityResolution.Invalid;
        }

        var lbaDataSizeExponent = namespaceData[lbaFormatOffset + 2];
        // The exponent must be 9-31, that is 512 bytes to 2 GiB blocks, which also keeps the shift
        // below 64.
        if (lbaDataSizeExponent < MinimumNvmeLbaDataSizeExponent ||
            lbaDataSizeExponent > MaximumNvmeLbaDataSizeExponent)
        {
            return NvmeNamespaceCapacityResolution.Invalid;
        }

        // For a provisioned namespace, capacity is the unsigned count permanently allocated to
        // it. Size is the currently usable/thin-provisioned count and can legitimately be zero.
        var namespaceBlockCount = capacitySource.Contains("Capacity", StringComparison.OrdinalIgnoreCase)
            ? namespaceCapacity ?? 0UL
            : namespaceSize ?? 0UL;
        // Falls back to the other count when the preferred one is zero or absent.
        if (namespaceBlockCount == 0)
        {
            namespaceBlockCount = capacitySource.Contains("Capacity", StringComparison.OrdinalIgnoreCase)
                ? namespaceSize ?? 0UL
                : namespaceCapacity ?? 0UL;
        }

        if (namespaceBlockCount == 0)
        {
            return NvmeNamespaceCapacityResolution.Invalid;
        }

        try
        {
            var logicalBlockSizeBytes = 1UL << lbaDataSizeExponent;
            // For example, 1,953,525,168 blocks of 2^9 bytes give 1,000,204,886,016 bytes; a
            // product beyond ulong throws and is reported as invalid.
            var capacityBytes = checked(namespaceBlockCount * logicalBlockSizeBytes);

            // Return the exact unsigned result without narrowing here; callers must retain
            // unsigned64 precision on NSZE/NCAP and apply only the external JSON-safe contract.
            return new NvmeNamespaceCapacityResolution(
                true,
                capacityBytes,
                namespaceBlockCount,
                lbaDataSizeExponent,
                logicalBlockSizeBytes);
        }
        catch (OverflowException)
        {
            return NvmeNamespaceCapacityResolution.Invalid;
        }
    }
}
