/*
 * Holds generated config text, its target path in the package, and optional hashed credential
 * bytes with their file path.
 */
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Represents the payload returned by ConfigBuilder-like operations.
/// </summary>
public sealed class ConfigPayload
{
    public string ConfigContent { get; set; } = string.Empty;
    /// <summary>
    /// Default relative target path, written with forward slashes.
    /// </summary>
    public string TargetConfigPath { get; set; } = "TERA_Interface/PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG";
    public byte[]? HashedCredentialBytes { get; set; }
    public string? CredentialFilePath { get; set; }
    public List<string> DiagnosticMessages { get; set; } = new();
}
