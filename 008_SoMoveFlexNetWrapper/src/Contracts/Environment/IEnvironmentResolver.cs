using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Contracts.Environment;

/// <summary>
/// Host-facing abstraction for deterministic environment resolution.
/// </summary>
public interface IEnvironmentResolver
{
    /// <summary>
    /// Pairs with GetResolutionDetails, which describes how this value was chosen.
    /// </summary>
    FlexNetEnvironment ResolveEnvironment();

    string GetResolutionDetails();
}
