/*
 * Bundles a validated package snapshot and a config payload with the output location for the
 * repackaged zip.
 */
namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Request for snapshot -> patch(config) -> repackage output pipeline.
/// </summary>
public sealed class RepackageRequest
{
    public ValidatedPackageArtifact ValidatedPackage { get; set; } = new();
    public ConfigPayload ConfigPayload { get; set; } = new();
    public string OutputDirectory { get; set; } = string.Empty;
    public string OutputZipFileName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so the validated snapshot is cleaned up unless this is turned off.
    /// </summary>
    public bool CleanupValidatedSnapshot { get; set; } = true;
}
