/*
 * Records a validated zip: its source path, the snapshot copy's path and SHA-256, the validation
 * time and detail pairs.
 */
using System;
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Artifact representing a validated FlexNet package snapshot.
/// </summary>
public sealed class ValidatedPackageArtifact
{
    public string SourceZipFilePath { get; set; } = string.Empty;
    public string SnapshotZipFilePath { get; set; } = string.Empty;
    public string SnapshotZipSha256 { get; set; } = string.Empty;
    /// <summary>
    /// Set to the UTC time at construction unless overwritten.
    /// </summary>
    public DateTime ValidatedAtUtc { get; set; } = DateTime.UtcNow;
    public Dictionary<string, string> ValidationDetails { get; set; } = new();
}
