/*
 * Names the zip to validate, which checks to run, and the size, entry-count and compression-ratio
 * limits for the archive.
 */
using SoMoveFlexNetWrapper.Models.Security;

namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Request describing what local package validation should verify.
/// </summary>
public sealed class PackageValidationRequest
{
    public string ZipFilePath { get; set; } = string.Empty;
    public bool ValidateSignature { get; set; } = true;
    public bool ValidateStructure { get; set; } = true;
    public string? ExpectedSignature { get; set; }
    /// <summary>
    /// 10 MiB is 10,485,760 bytes. The total uncompressed limit below is 50 MiB and the per-entry
    /// limit is 20 MiB.
    /// </summary>
    public long MaxZipSizeBytes { get; set; } = 10L * 1024 * 1024;
    public int MaxZipEntries { get; set; } = 100;
    public long MaxTotalUncompressedBytes { get; set; } = 50L * 1024 * 1024;
    public long MaxEntryUncompressedBytes { get; set; } = 20L * 1024 * 1024;
    public double MaxCompressionRatio { get; set; } = 100.0;
}
