using SoMoveFlexNetWrapper.Models.Packaging;
using System.Threading;
using System.Threading.Tasks;

namespace SoMoveFlexNetWrapper.Contracts.Packaging;

/// <summary>
/// Validates local FlexNet package artifacts before any provisioning/resource generation.
/// </summary>
public interface IPackageValidator
{
    /// <summary>
    /// Same request and result types as ValidatePackageAsync, so requests can be passed straight
    /// through.
    /// </summary>
    Task<ValidationResult> ValidateAsync(
        PackageValidationRequest request,
        CancellationToken cancellationToken = default);
}
