/*
 * Declares the async wrapper operations: package validation, capability request, config payload
 * building and repackaging. The types chain together: the ValidatedPackageArtifact from validation
 * and the ConfigPayload from building both feed the RepackageRequest.
 */
using SoMoveFlexNetWrapper.Models.Capability;
using SoMoveFlexNetWrapper.Models.Common;
using SoMoveFlexNetWrapper.Models.Packaging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SoMoveFlexNetWrapper.Contracts.Capability;

/// <summary>
/// Defines the modern wrapper-service contract for capability and local package validation workflows.
/// </summary>
public interface ISoMoveFlexNetWrapper
{
    Task<ValidationResult> ValidatePackageAsync(
        PackageValidationRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Progress is optional, and each report carries a percent and a message.
    /// </summary>
    Task<CapabilityRequestResult> RequestCapabilityAsync(
        CapabilityRequestDetails request,
        IProgress<WrapperProgressUpdate>? progress = null,
        CancellationToken cancellationToken = default);

    Task<ConfigPayload> BuildConfigPayloadAsync(
        ConfigPayloadRequest request,
        CancellationToken cancellationToken = default);

    Task<ResourcePackageResult> ApplyConfigAndRepackageAsync(
        RepackageRequest request,
        IProgress<WrapperProgressUpdate>? progress = null,
        CancellationToken cancellationToken = default);
}
