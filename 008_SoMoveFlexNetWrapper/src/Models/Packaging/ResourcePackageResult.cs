using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Resource package output from FlexNet (VCF3) used downstream by the host application.
/// </summary>
public sealed class ResourcePackageResult
{
    public string DeviceRootFolderPath { get; set; } = string.Empty;
    public string ResponseType { get; set; } = string.Empty;
    public string CorrelationId { get; set; } = string.Empty;
    /// <summary>
    /// Collections default to empty lists, so readers need no null checks.
    /// </summary>
    public IReadOnlyCollection<string> StatusMessages { get; set; } = new List<string>();
    public IReadOnlyCollection<string> GrantedFeatures { get; set; } = new List<string>();
    public byte[]? PackageBytes { get; set; }
    /// <summary>
    /// False for both null and zero-length bytes, so this one check covers both.
    /// </summary>
    public bool HasPackageBytes => PackageBytes is { Length: > 0 };
}
