using System.Collections.Generic;

/// <summary>
/// One memory module's record, keyed by Slot; every field except Slot and CapacityReasonCode may be
/// null, so readers must handle missing values.
/// </summary>
internal sealed record SpdProbeModule(int Slot, string? Manufacturer, long? CapacityBytes, string CapacityReasonCode, string? MemoryType, string? PartNumber, string? SerialNumber, string? Address);
/// <summary>
/// ModuleCount is a separate positional value from Modules, so nothing in this record keeps the two
/// in step.
/// </summary>
internal sealed record SpdProbeResult(int AttemptNumber, string State, string ReasonCode, long DurationMs, bool Administrator, bool PawnIoInstalled, string? PawnIoVersion, bool? DriverLoadSucceeded, int? SmbusCount, IReadOnlyList<string>? SmbusTypes, IReadOnlyList<string>? DetectedSpdAddresses, int ModuleCount, string FinalFailureReason, IReadOnlyList<SpdProbeModule> Modules);
