namespace SoMoveFlexNetWrapper.Models.Capability;

/// <summary>
/// Describes the final capability workflow outcome.
/// </summary>
public enum CapabilityRequestOutcome
{
    /// <summary>
    /// Failed is 0, so a default-initialised value reads as failure.
    /// </summary>
    Failed = 0,
    Success = 1,
    IdempotentRecovered = 2
}
