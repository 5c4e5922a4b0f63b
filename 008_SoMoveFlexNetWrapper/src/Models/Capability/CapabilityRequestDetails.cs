using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Models.Capability;

/// <summary>
/// Instance-based capability-request input contract.
/// </summary>
public sealed class CapabilityRequestDetails
{
    public string DeviceId { get; set; } = string.Empty;
    public string LicenseActivationId { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to production and a quantity of one when the caller sets neither.
    /// </summary>
    public FlexNetEnvironment Environment { get; set; } = FlexNetEnvironment.Prod;
    public int Quantity { get; set; } = 1;

    /// <summary>
    /// Optional override for the FlexNet host name.
    /// </summary>
    public string? HostName { get; set; }
}
