using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Result returned by local package validation before resource generation.
/// </summary>
public sealed class ValidationResult
{
    /// <summary>
    /// Starts valid; adding to ErrorMessages does not change this, so failing checks must also set
    /// it false.
    /// </summary>
    public bool IsValid { get; set; } = true;
    public List<string> ErrorMessages { get; set; } = new();
    public Dictionary<string, string> Details { get; set; } = new();
    public ValidatedPackageArtifact? ValidatedArtifact { get; set; }
}
