namespace SoMoveFlexNetWrapper.Models.Capability;

/// <summary>
/// Structured status detail returned by capability operations.
/// </summary>
public sealed class CapabilityStatusDetail
{
    /// <summary>
    /// Nullable so that a missing code differs from zero; the text fields default to empty strings.
    /// </summary>
    public int? Code { get; set; }
    public string Type { get; set; } = string.Empty;
    public string TypeDescription { get; set; } = string.Empty;
    public string CodeDescription { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
}
