// Resolves the model and the size of one made-up NVMe disk and prints both records.
var model = DiskModelResolver.Resolve(
    "  Samsung SSD 980 PRO 1TB ",
    "Samsung SSD 980 PRO 1TB",
    "SSD 980 PRO",
    "Samsung",
    "NvmeProbe");
Console.WriteLine(model);

// Identify Namespace data: FLBAS picks LBA format 0, whose size exponent is 9 (512-byte blocks).
var namespaceData = new byte[4096];
namespaceData[128 + 2] = 9;
var capacity = DiskCapacityResolver.Resolve(
    "1953525168",
    "NVMe Namespace Size",
    namespaceData,
    namespaceCapacity: 1953525168,
    namespaceSize: 1953525168);
Console.WriteLine(capacity);
