/// <summary>
/// Holds a resolved disk model, or null, plus trimmed inputs, source, state and reason.
/// </summary>
internal sealed record DiskModelSelection(
    string? Model,
    string ReportedModel,
    string DisplayName,
    string ProductName,
    string VendorName,
    string ProbeStrategy,
    string Source,
    string State,
    string ReasonCode);
