using SoMoveFlexNetWrapper.Models.Security;
using System.Runtime.Versioning;

namespace SoMoveFlexNetWrapper.Contracts.Security;

/// <summary>
/// Abstraction for CMS/PKCS7 signature validation of provisioning packages.
/// </summary>
public interface ICmsPackageSignatureValidator
{
    /// <summary>
    /// Validates a signed provisioning package
    /// </summary>
    /// <param name="packagePath">Path to the package file</param>
    /// <returns>CMS signature validation result</returns>
    CmsSignatureValidationResult ValidatePackage(string packagePath);
}
