namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Request contract for config payload generation in the wrapper responsibility path.
/// </summary>
public sealed class ConfigPayloadRequest
{
    public string DeviceId { get; set; } = string.Empty;
    /// <summary>
    /// Credentials are included unless the caller opts out.
    /// </summary>
    public bool IncludeHashedCredentials { get; set; } = true;
}
