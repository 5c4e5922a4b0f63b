namespace SoMoveFlexNetWrapper.Models.Packaging;

/// <summary>
/// Shared package artifact names used by both responses and validation.
/// </summary>
public static class PackageArtifactNames
{
    /// <summary>
    /// Responses and validation both read these names, so a rename affects both together.
    /// </summary>
    public const string PayloadZipName = "TeSys_Interface.zip";
    public const string SignatureFileName = "signed.bin";
}
