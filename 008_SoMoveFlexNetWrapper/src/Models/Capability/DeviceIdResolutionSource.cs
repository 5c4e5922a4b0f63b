namespace SoMoveFlexNetWrapper.Models.Capability;

/// <summary>
/// Source used to determine the effective device ID for capability workflows.
/// </summary>
public enum DeviceIdResolutionSource
{
    /// <summary>
    /// The enum default is CapabilityResponseHostIds, while CapabilityRequestResult explicitly
    /// starts at RequestFallback.
    /// </summary>
    CapabilityResponseHostIds = 0,
    RequestFallback = 1
}
