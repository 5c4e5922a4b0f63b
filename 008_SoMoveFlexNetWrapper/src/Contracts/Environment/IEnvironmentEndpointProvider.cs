using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Contracts.Environment;

/// <summary>
/// Resolves environment-specific capability endpoints.
/// </summary>
public interface IEnvironmentEndpointProvider
{
    /// <summary>
    /// One endpoint per FlexNetEnvironment value.
    /// </summary>
    string GetEndpoint(FlexNetEnvironment environment);
}
