/*
 * Acts as a single facade over four operations: package validation, FlexNet capability requests,
 * CONFIG payload generation and repackaging. Each public method checks its request first and then
 * hands the work to a collaborator. That collaborator is a package validator, the FlxDotNetClient
 * licensing session and transport, a ConfigPayloadBuilder, or a PackageRepackager. The options
 * object passed to the constructor is the only shared state, and every operation reads only the
 * option members it needs. Failures raised inside each method's try block come back as result
 * objects with messages instead of propagating. Progress for the capability and repackage steps is
 * reported on one percentage scale: 10, 25, 40, 55, 70 and 85, then 95 and 100.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SoMoveFlexNetWrapper.Contracts.Capability;
using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Models.Capability;
using SoMoveFlexNetWrapper.Models.Common;
using SoMoveFlexNetWrapper.Models.Environment;
using SoMoveFlexNetWrapper.Models.Packaging;
using SoMoveFlexNetWrapper.Properties;
using SoMoveFlexNetWrapper.Services.Packaging;

namespace SoMoveFlexNetWrapper.Services.Capability
{
    public sealed class SoMoveFlexNetWrapper : ISoMoveFlexNetWrapper
    {
        /// <summary>
        /// Accepts the literal prefix Tesys_ followed by six colon-separated hex pairs, for example
        /// Tesys_00:1A:2B:3C:4D:5E. Because IgnoreCase is set, the prefix and hex digits may use
        /// either case.
        /// </summary>
        private static readonly Regex DeviceIdRegex = new Regex(@"^Tesys_(?:[0-9A-Fa-f]{2}:){5}[0-9A-Fa-f]{2}$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Requires ACT- plus four groups of four letters or digits joined by hyphens, so a match
        /// is always 4 + 16 + 3 = 23 characters, for example ACT-AB12-CD34-EF56-GH78. IgnoreCase
        /// lets lowercase letters pass as well.
        /// </summary>
        private static readonly Regex LicenseActivationIdRegex = new Regex(@"^ACT-[A-Z0-9]{4}(?:-[A-Z0-9]{4}){3}$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Null when the constructor's try block throws. Every reader uses null-conditional access
        /// or checks for null first, so a null value only makes the dependent operations fail or
        /// fall back.
        /// </summary>
        private readonly FlexNetWrapperOptions? _options;

        /// <summary>
        /// Keeps the options even when ValidateOptions reports missing members. The public methods
        /// recheck the specific members they use, so a partly configured object disables only the
        /// operations that depend on the missing parts.
        /// </summary>
        public SoMoveFlexNetWrapper(FlexNetWrapperOptions options)
        {
            try
            {
                _options = options;

                ValidateOptions(_options);
            }
            catch (Exception)
            {
                _options = null;
            }
        }

        /// <summary>
        /// Starts from a failure result and returns it with a resource message when the request is
        /// null or has a blank ZipFilePath. Otherwise the validator's own response is returned
        /// unchanged.
        /// </summary>
        public async Task<ValidationResult> ValidatePackageAsync(
            global::SoMoveFlexNetWrapper.Models.Packaging.PackageValidationRequest request,
            CancellationToken cancellationToken = default)
        {
            var validationResult = CreateValidationFailureResult();

            try
            {
                if (!ValidatePackageRequest(request))
                {
                    validationResult.ErrorMessages.Add(GetResourceText("Error_PackageValidationRequestRequired"));
                    return validationResult;
                }

                // Falls back to a PackageValidationService built with null when the options are
                // null or have no PackageValidator. Validation therefore still runs without
                // configuration.
                var packageValidator = _options?.PackageValidator ?? new PackageValidationService(null);
                var response = await packageValidator.ValidateAsync(request, cancellationToken).ConfigureAwait(false);

                return response;
            }
            catch (Exception ex)
            {
                // The catch replaces ErrorMessages with a new list holding only the exception
                // text. Details keeps the empty dictionary created at the start.
                validationResult.IsValid = false;
                validationResult.ValidatedArtifact = null;
                validationResult.ErrorMessages = new List<string> { ex.Message };
            }

            return validationResult;
        }

        /// <summary>
        /// Rejects bad request fields and incomplete runtime options before any licensing work
        /// starts. It then runs the synchronous FlexNet calls on the thread pool and converts any
        /// exception into a Failed result.
        /// </summary>
        public async Task<CapabilityRequestResult> RequestCapabilityAsync(
            CapabilityRequestDetails request,
            IProgress<WrapperProgressUpdate>? progress = null,
            CancellationToken cancellationToken = default)
        {
            CapabilityRequestResult result;

            try
            {
                if (!ValidateCapabilityRequest(request) || !ValidateCapabilityRuntimeOptions())
                {
                    return BuildCapabilityFailureResultFromMessage("Capability request validation failed.");
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return BuildCapabilityFailureResultFromMessage("Capability request was cancelled.");
                }

                // Passing the token to Task.Run means cancellation before the task starts surfaces
                // as an exception. The catch below turns that exception into a Failed result
                // carrying the exception message.
                result = await Task.Run(() => ExecuteCapabilityRequest(request, progress, cancellationToken), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = BuildCapabilityFailureResult(ex, capabilityResponseBytes: null);
            }

            return result;
        }

        /// <summary>
        /// Needs a DeviceId that matches the Tesys pattern and a configured PrivateKeyProvider.
        /// Each missing prerequisite adds one diagnostic message to an otherwise empty payload,
        /// which is then returned.
        /// </summary>
        public async Task<ConfigPayload> BuildConfigPayloadAsync(
            ConfigPayloadRequest request,
            CancellationToken cancellationToken = default)
        {
            var result = CreateEmptyConfigPayload();

            try
            {
                if (!ValidateConfigPayloadRequest(request))
                {
                    var validationMessage = GetResourceText("Error_ConfigPayloadRequestRequired");
                    result.DiagnosticMessages!.Add(validationMessage);
                    return result;
                }

                IPrivateKeyProvider? privateKeyProvider = _options?.PrivateKeyProvider;

                if (privateKeyProvider is null)
                {
                    var missingProviderMessage = GetResourceText("Error_PrivateKeyProviderNotConfigured");
                    result.DiagnosticMessages!.Add(missingProviderMessage);
                    return result;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    result.DiagnosticMessages!.Add("CONFIG payload generation was cancelled.");
                    return result;
                }

                var payloadBuilder = new ConfigPayloadBuilder(privateKeyProvider);
                // Replaces the placeholder payload with the builder's payload. Cancellation is
                // checked only before this call.
                result = await payloadBuilder.BuildAsync(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Runs only when building threw. At that point result is still the placeholder
                // from CreateEmptyConfigPayload, so DiagnosticMessages is non-null here.
                result.DiagnosticMessages!.Add(FormatResourceText("Error_ConfigPayloadGenerationFailed_Format", ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Returns an empty failure result, with no status message, when the request or its
        /// ValidatedPackage is null. Otherwise it repackages on the thread pool.
        /// </summary>
        public async Task<ResourcePackageResult> ApplyConfigAndRepackageAsync(
            RepackageRequest request,
            IProgress<WrapperProgressUpdate>? progress = null,
            CancellationToken cancellationToken = default)
        {
            var result = CreateResourcePackageFailureResult();

            try
            {
                if (!ValidateRepackageRequest(request))
                {
                    return result;
                }

                // Reports 95 before starting, continuing the scale that RequestCapabilityAsync
                // leaves at 85.
                ReportProgress(progress, 95, @"Progress_Text_NinetyFive_Percent");

                if (cancellationToken.IsCancellationRequested)
                {
                    return result;
                }

                var repackager = new PackageRepackager();

                result = await Task.Run(() => repackager.Repackage(request), cancellationToken).ConfigureAwait(false);

                if (HasGeneratedPackageOutput(result))
                {
                    // Reaching 100 is reported only when the repackager produced non-empty package
                    // bytes. A result without bytes ends the progress at 95.
                    ReportProgress(progress, 100, @"Progress_Text_Hundred_Percent");
                }
            }
            catch (Exception ex)
            {
                // On exception the result is rebuilt with only the message set. The fields
                // initialised by CreateResourcePackageFailureResult fall back to the type's own
                // defaults.
                result = new ResourcePackageResult
                {
                    PackageBytes = null,
                    StatusMessages = new List<string>
                    {
                        ex.Message
                    }
                };
            }

            return result;
        }

        /// <summary>
        /// Returns false for a null result, null bytes or a zero-length byte array.
        /// </summary>
        private static bool HasGeneratedPackageOutput(ResourcePackageResult packageResult)
        {
            return packageResult is not null &&
                   packageResult.PackageBytes is { Length: > 0 };
        }

        /// <summary>
        /// Performs the whole capability exchange in order: resolve the environment and endpoint,
        /// load identity data, open a licensing session, build and send the request, then process
        /// the response.
        /// </summary>
        private CapabilityRequestResult ExecuteCapabilityRequest(
            CapabilityRequestDetails request,
            IProgress<WrapperProgressUpdate>? progress,
            CancellationToken cancellationToken)
        {
            // Declared outside the try so the exception handler can still see bytes already
            // received when ProcessCapabilityResponse throws. The idempotent recovery path reports
            // those bytes.
            byte[]? capabilityResponseBytes = null;

            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return BuildCapabilityFailureResultFromMessage("Capability request was cancelled.");
                }

                ReportProgress(progress, 10, @"Progress_Text_Ten_Percent");

                FlexNetEnvironment targetEnvironment = ResolveTargetEnvironment(request);
                var serverUrl = ResolveServerUrl(targetEnvironment);
                var identityData = GetRequiredIdentityData();

                // A cancellation here, empty identity data or a blank endpoint all produce the
                // same generic prerequisite failure message.
                if (cancellationToken.IsCancellationRequested || identityData.Length == 0 || string.IsNullOrWhiteSpace(serverUrl))
                {
                    return BuildCapabilityFailureResultFromMessage("Capability request prerequisites are not available.");
                }

                ReportProgress(progress, 25, @"Progress_Text_TwentyFive_Percent");

                using var licensingSession = CreateLicensingSession(identityData, request);

                // Both helpers return empty arrays instead of throwing when cancelled or when
                // nothing comes back. A cancellation in these steps therefore reaches the caller
                // as the empty-response error below.
                var capabilityRequestBytes = CreateCapabilityRequestBytes(licensingSession, request, progress, cancellationToken);
                capabilityResponseBytes = SendCapabilityRequest(serverUrl, capabilityRequestBytes, progress, cancellationToken);

                if (capabilityResponseBytes.Length == 0)
                {
                    return BuildCapabilityFailureResultFromMessage(GetResourceText("Error_CapabilityResponseEmpty"));
                }

                // The raw response bytes must be processed by the same session that created the
                // request. Any exception from processing is routed to
                // HandleCapabilityExecutionException together with the bytes.
                var capabilityResponse = licensingSession.LicenseManager.ProcessCapabilityResponse(capabilityResponseBytes);
                var result = BuildCapabilityResult(request, capabilityResponse, capabilityResponseBytes, progress);

                return result;
            }
            catch (Exception ex)
            {
                return HandleCapabilityExecutionException(request, capabilityResponseBytes, ex);
            }
        }

        /// <summary>
        /// A configured EnvironmentResolver always overrides the environment carried in the
        /// request. The request value is used only when no resolver exists.
        /// </summary>
        private FlexNetEnvironment ResolveTargetEnvironment(CapabilityRequestDetails request)
        {
            FlexNetEnvironment targetEnvironment = request.Environment;

            if (_options?.EnvironmentResolver is not null)
            {
                targetEnvironment = _options.EnvironmentResolver.ResolveEnvironment();
            }

            return targetEnvironment;
        }

        /// <summary>
        /// Returns an empty string when no EndpointProvider is configured. The caller treats a
        /// blank URL as a missing prerequisite.
        /// </summary>
        private string ResolveServerUrl(FlexNetEnvironment environment)
        {
            string serverUrl = string.Empty;

            if (_options?.EndpointProvider is not null)
            {
                serverUrl = _options.EndpointProvider.GetEndpoint(environment);
            }

            return serverUrl;
        }

        /// <summary>
        /// Normalises a missing provider, null data and zero-length data to an empty array, so the
        /// caller only needs to check Length.
        /// </summary>
        private byte[] GetRequiredIdentityData()
        {
            var identityData = Array.Empty<byte>();

            if (_options?.IdentityDataProvider is not null)
            {
                var providedIdentityData = _options.IdentityDataProvider.GetIdentityData();

                if (providedIdentityData is not null && providedIdentityData.Length > 0)
                {
                    identityData = providedIdentityData;
                }
            }

            return identityData;
        }

        /// <summary>
        /// Opens a licensing session from the identity data, the trusted storage path and the
        /// device id. HostType is copied from the options even when it is null.
        /// </summary>
        private FlxDotNetClient.ILicensing CreateLicensingSession(byte[] identityData, CapabilityRequestDetails request)
        {
            var licensingSession = FlxDotNetClient.LicensingFactory.GetLicensing(
                identityData,
                _options?.TrustedStoragePath,
                request.DeviceId);

            licensingSession.LicenseManager.HostType = _options?.HostType;

            // HostName is assigned only when the request supplies one, so an empty value leaves
            // the session's own HostName untouched.
            if (!string.IsNullOrEmpty(request.HostName))
            {
                licensingSession.LicenseManager.HostName = request.HostName;
            }

            return licensingSession;
        }

        /// <summary>
        /// Builds the binary capability request for one rights id and quantity. ForceResponse is
        /// set to true on the request options. Cancellation is checked before both stages, and a
        /// cancellation yields an empty array.
        /// </summary>
        private static byte[] CreateCapabilityRequestBytes(
            FlxDotNetClient.ILicensing licensingSession,
            CapabilityRequestDetails request,
            IProgress<WrapperProgressUpdate>? progress,
            CancellationToken cancellationToken)
        {
            var capabilityRequestBytes = Array.Empty<byte>();

            if (!cancellationToken.IsCancellationRequested)
            {
                ReportProgress(progress, 40, @"Progress_Text_Forty_Percent");

                var capabilityOptions = licensingSession.LicenseManager.CreateCapabilityRequestOptions();
                capabilityOptions.AddRightsId(request.LicenseActivationId, request.Quantity);
                capabilityOptions.ForceResponse = true;

                if (!cancellationToken.IsCancellationRequested)
                {
                    ReportProgress(progress, 55, @"Progress_Text_FiftyFive_Percent");
                    capabilityRequestBytes = licensingSession.LicenseManager.CreateCapabilityRequest(capabilityOptions).ToArray();
                }
            }

            return capabilityRequestBytes;
        }

        /// <summary>
        /// Sends only when the URL is non-blank, the request is non-empty and no cancellation was
        /// requested. The communication object is disposed at the end of the block.
        /// </summary>
        private static byte[] SendCapabilityRequest(
            string serverUrl,
            byte[] capabilityRequestBytes,
            IProgress<WrapperProgressUpdate>? progress,
            CancellationToken cancellationToken)
        {
            var capabilityResponseBytes = Array.Empty<byte>();

            if (!string.IsNullOrWhiteSpace(serverUrl) && capabilityRequestBytes is { Length: > 0 } && !cancellationToken.IsCancellationRequested)
            {
                using var communication = FlxDotNetClient.CommFactory.Create(serverUrl);
                byte[] responseBytes;
                communication.SendBinaryMessage(capabilityRequestBytes, out responseBytes);

                if (responseBytes is not null && responseBytes.Length > 0)
                {
                    capabilityResponseBytes = responseBytes;
                    // Progress 70 is reported only for a non-empty reply. An empty reply returns
                    // an empty array with no progress update.
                    ReportProgress(progress, 70, @"Progress_Text_Seventy_Percent");
                }
            }

            return capabilityResponseBytes;
        }

        /// <summary>
        /// Copies the correlation id, raw bytes and parsed response into a new result. Details are
        /// added before validation, so status details, metadata and the device id message are
        /// present even when validation fails.
        /// </summary>
        private CapabilityRequestResult BuildCapabilityResult(
            CapabilityRequestDetails request,
            FlxDotNetClient.ICapabilityResponse capabilityResponse,
            byte[] capabilityResponseBytes,
            IProgress<WrapperProgressUpdate>? progress)
        {
            var result = new CapabilityRequestResult
            {
                CorrelationId = capabilityResponse.CorrelationId,
                ResponseBytes = capabilityResponseBytes,
                CapabilityResponse = capabilityResponse
            };

            EnrichCapabilityResponseDetails(result, request, capabilityResponse);

            if (TryValidateCapabilityResponse(result, capabilityResponse))
            {
                // Success is set only here. A result that fails validation keeps the Failed state
                // set by TryValidateCapabilityResponse.
                MarkCapabilitySuccess(result);
                ReportProgress(progress, 85, @"Progress_Text_EightyFive_Percent");
            }

            return result;
        }

        /// <summary>
        /// Appends in a fixed order: structured status entries, detailed status text, idempotent
        /// notes, then reflected metadata. The device id resolution message is always the last
        /// status message added here.
        /// </summary>
        private void EnrichCapabilityResponseDetails(
            CapabilityRequestResult result,
            CapabilityRequestDetails request,
            FlxDotNetClient.ICapabilityResponse capabilityResponse)
        {
            result.StatusDetails.AddRange(BuildStatusDetails(capabilityResponse));
            result.StatusMessages.AddRange(FlexNetStatusCodeHandler.GetDetailedStatusInfo(capabilityResponse));
            result.StatusMessages.AddRange(FlexNetStatusCodeHandler.GetIdempotentStatusNotes(capabilityResponse));
            ApplyCapabilityResponseMetadata(result, capabilityResponse);
            ResolveResponseDeviceId(result, request.DeviceId, capabilityResponse);
        }

        /// <summary>
        /// On an invalid response it marks the result Failed and stores the handler's user message.
        /// That message is also added to StatusMessages when non-empty, followed by the correlation
        /// id line.
        /// </summary>
        private bool TryValidateCapabilityResponse(
            CapabilityRequestResult result,
            FlxDotNetClient.ICapabilityResponse capabilityResponse)
        {
            bool isResponseValid = true;
            var validationResult = FlexNetStatusCodeHandler.ValidateCapabilityResponse(capabilityResponse);

            if (!validationResult.IsValid)
            {
                isResponseValid = false;
                result.IsSuccessful = false;
                result.Outcome = CapabilityRequestOutcome.Failed;
                result.ErrorMessage = validationResult.UserMessage;

                if (!string.IsNullOrEmpty(validationResult.UserMessage))
                {
                    result.StatusMessages.Add(validationResult.UserMessage);
                }

                AddCorrelationStatusIfPresent(result.StatusMessages, result.CorrelationId);
            }

            return isResponseValid;
        }

        private static void MarkCapabilitySuccess(CapabilityRequestResult result)
        {
            result.IsSuccessful = true;
            result.Outcome = CapabilityRequestOutcome.Success;
            result.ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Prefers the first host id found in the response, for example Tesys_00:1A:2B:3C:4D:5E. If
        /// none is found it falls back to the request's DeviceId. The chosen source is recorded in
        /// DeviceIdSource, and a status message names it.
        /// </summary>
        private void ResolveResponseDeviceId(
            CapabilityRequestResult result,
            string fallbackDeviceId,
            FlxDotNetClient.ICapabilityResponse capabilityResponse)
        {
            var responseDeviceId = TryGetPrimaryResponseDeviceId(capabilityResponse);
            var hasResponseDeviceId = !string.IsNullOrWhiteSpace(responseDeviceId);

            result.DeviceId = hasResponseDeviceId ? responseDeviceId : fallbackDeviceId;
            result.DeviceIdSource = hasResponseDeviceId
                ? DeviceIdResolutionSource.CapabilityResponseHostIds
                : DeviceIdResolutionSource.RequestFallback;

            var deviceIdDebugKey = hasResponseDeviceId
                ? @"Info_DeviceIdResolvedFromResponse_Format"
                : @"Info_DeviceIdFallbackToRequest";
            var deviceIdDebugMessage = hasResponseDeviceId
                ? FormatResourceText(deviceIdDebugKey, result.DeviceId)
                : GetResourceText(deviceIdDebugKey);

            result.StatusMessages.Add(deviceIdDebugMessage);
        }

        private static string? TryGetPrimaryResponseDeviceId(FlxDotNetClient.ICapabilityResponse capabilityResponse)
        {
            string? responseDeviceId = null;

            if (capabilityResponse?.HostIds is { Count: > 0 })
            {
                // Takes the first id of the first HostIds value, following the collection's
                // enumeration order. An empty first value yields null, which falls back to the
                // request id.
                responseDeviceId = capabilityResponse.HostIds.Values.FirstOrDefault()?.FirstOrDefault();
            }

            return responseDeviceId;
        }

        /// <summary>
        /// A session exception that matches the known idempotent signature becomes a recovered
        /// success. Every other exception becomes a Failed result.
        /// </summary>
        private CapabilityRequestResult HandleCapabilityExecutionException(
            CapabilityRequestDetails request,
            byte[]? capabilityResponseBytes,
            Exception ex)
        {
            if (IsKnownIdempotentSessionException(ex))
            {
                return BuildIdempotentRecoveredResult(request, capabilityResponseBytes, ex);
            }

            return BuildCapabilityFailureResult(ex, capabilityResponseBytes);
        }

        /// <summary>
        /// Treats the exchange as successful with outcome IdempotentRecovered. The device id comes
        /// from the request because no parsed response is available.
        /// </summary>
        private CapabilityRequestResult BuildIdempotentRecoveredResult(
            CapabilityRequestDetails request,
            byte[]? capabilityResponseBytes,
            Exception ex)
        {
            var result = new CapabilityRequestResult
            {
                IsSuccessful = true,
                Outcome = CapabilityRequestOutcome.IdempotentRecovered,
                DeviceId = request.DeviceId,
                DeviceIdSource = DeviceIdResolutionSource.RequestFallback,
                ResponseBytes = capabilityResponseBytes,
                ErrorMessage = string.Empty
            };

            result.StatusMessages.Add(GetResourceText("Info_IdempotentSessionRecovered"));

            if (capabilityResponseBytes is { Length: > 0 })
            {
                // Records only the length of the captured raw bytes, for example a 512-byte reply
                // adds a message formatted with 512.
                result.StatusMessages.Add(FormatResourceText("Info_RawCapabilityBytesCaptured_Format", capabilityResponseBytes.Length));
            }

            result.StatusMessages.Add(GetResourceText("Info_VerifyEntitlementInPortal"));
            AddExceptionDiagnostics(result.StatusMessages, ex);

            var extractedCorrelationId = TryGetExceptionCorrelationId(ex);

            if (!string.IsNullOrWhiteSpace(extractedCorrelationId))
            {
                // Unlike the failure path, a correlation id found on the exception is stored on
                // the result as well as added to the messages.
                result.CorrelationId = extractedCorrelationId;
                AddCorrelationStatusIfPresent(result.StatusMessages, extractedCorrelationId);
            }

            return result;
        }

        /// <summary>
        /// Builds a Failed result with the exception message and type as diagnostics and keeps any
        /// raw bytes received. A correlation id read from the exception is added only as a status
        /// message, not set on CorrelationId.
        /// </summary>
        private CapabilityRequestResult BuildCapabilityFailureResult(Exception ex, byte[]? capabilityResponseBytes)
        {
            var result = new CapabilityRequestResult
            {
                IsSuccessful = false,
                Outcome = CapabilityRequestOutcome.Failed,
                ResponseBytes = capabilityResponseBytes,
                ErrorMessage = ex.Message
            };

            AddExceptionDiagnostics(result.StatusMessages, ex);
            AddCorrelationStatusIfPresent(result.StatusMessages, result.CorrelationId);

            var extractedCorrelationId = TryGetExceptionCorrelationId(ex);

            if (!string.IsNullOrWhiteSpace(extractedCorrelationId))
            {
                result.StatusMessages.Add(FormatResourceText("Info_CorrelationIdException_Format", extractedCorrelationId));
            }

            return result;
        }

        /// <summary>
        /// Uses the message both as ErrorMessage and as the single status message. The collection
        /// initializer adds to the StatusMessages list that the result type creates itself.
        /// </summary>
        private CapabilityRequestResult BuildCapabilityFailureResultFromMessage(string message)
        {
            return new CapabilityRequestResult
            {
                IsSuccessful = false,
                Outcome = CapabilityRequestOutcome.Failed,
                ErrorMessage = message,
                StatusMessages =
                {
                    message
                }
            };
        }

        /// <summary>
        /// Each line uses the resource format when present and otherwise the inline English format,
        /// formatted with invariant culture.
        /// </summary>
        private static void AddExceptionDiagnostics(List<string> messages, Exception ex)
        {
            messages.Add(string.Format(CultureInfo.InvariantCulture, Resources.ResourceManager.GetString("Info_CapabilityExceptionType_Format") ?? "Capability exception type: {0}", ex.GetType().Name));
            messages.Add(string.Format(CultureInfo.InvariantCulture, Resources.ResourceManager.GetString("Info_CapabilityExceptionMessage_Format") ?? "Capability exception message: {0}", ex.Message));
        }

        private static void AddCorrelationStatusIfPresent(List<string> messages, string? correlationId)
        {
            if (!string.IsNullOrWhiteSpace(correlationId))
            {
                messages.Add(string.Format(CultureInfo.InvariantCulture, Resources.ResourceManager.GetString("Info_CorrelationId_Format") ?? "CorrelationId: {0}", correlationId));
            }
        }

        /// <summary>
        /// Does nothing when no progress sink is given. The text comes from GetResourceText, so a
        /// missing resource shows the key itself.
        /// </summary>
        private static void ReportProgress(IProgress<WrapperProgressUpdate>? progress, int percent, string resourceKey)
        {
            progress?.Report(new WrapperProgressUpdate(percent, GetResourceText(resourceKey)));
        }

        /// <summary>
        /// Requires the identity provider, endpoint provider, trusted storage path and private key
        /// provider. EnvironmentResolver, PackageValidator and HostType are optional.
        /// </summary>
        private static bool ValidateOptions(FlexNetWrapperOptions options)
        {
            if (options is null)
            {
                return false;
            }

            if (options.IdentityDataProvider is null)
            {
                return false;
            }

            if (options.EndpointProvider is null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(options.TrustedStoragePath))
            {
                return false;
            }

            if (options.PrivateKeyProvider is null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as ValidateOptions except that PrivateKeyProvider is not required. The capability
        /// exchange does not use a private key provider.
        /// </summary>
        private bool ValidateCapabilityRuntimeOptions()
        {
            if (_options is null)
            {
                return false;
            }

            if (_options.IdentityDataProvider is null)
            {
                return false;
            }

            if (_options.EndpointProvider is null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(_options.TrustedStoragePath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A request is usable once it exists and names a non-blank zip path. Whether the file
        /// exists is left to the validator.
        /// </summary>
        private static bool ValidatePackageRequest(PackageValidationRequest? request)
        {
            if (request is null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(request.ZipFilePath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// All checks must pass: a Tesys-format DeviceId, an activation id that matches the pattern
        /// and is exactly 23 characters, and a positive Quantity. A quantity of 0 or less is
        /// rejected.
        /// </summary>
        private static bool ValidateCapabilityRequest(CapabilityRequestDetails? request)
        {
            if (request is null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(request.DeviceId))
            {
                return false;
            }

            if (!DeviceIdRegex.IsMatch(request.DeviceId))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(request.LicenseActivationId))
            {
                return false;
            }

            if (!LicenseActivationIdRegex.IsMatch(request.LicenseActivationId) || request.LicenseActivationId.Length != 23)
            {
                return false;
            }

            if (request.Quantity <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the device id is checked here. Every other payload field is left to
        /// ConfigPayloadBuilder.
        /// </summary>
        private static bool ValidateConfigPayloadRequest(ConfigPayloadRequest? request)
        {
            if (request is null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(request.DeviceId))
            {
                return false;
            }

            if (!DeviceIdRegex.IsMatch(request.DeviceId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only presence is checked, not the contents of the validated package.
        /// </summary>
        private static bool ValidateRepackageRequest(RepackageRequest? request)
        {
            if (request is null)
            {
                return false;
            }

            if (request.ValidatedPackage is null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a public instance property by name. A missing property or a value that is not a
        /// string yields null.
        /// </summary>
        private static string? ReadStringProperty(object target, string propertyName)
        {
            string? value = null;
            PropertyInfo? property = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

            if (property is not null)
            {
                value = property.GetValue(target) as string;
            }

            return value;
        }

        /// <summary>
        /// Maps each response status into a CapabilityStatusDetail, turning null text fields into
        /// empty strings and the code into an int. A null Status collection yields an empty list.
        /// </summary>
        private static List<CapabilityStatusDetail> BuildStatusDetails(FlxDotNetClient.ICapabilityResponse capabilityResponse)
        {
            var statusDetails = new List<CapabilityStatusDetail>();

            if (capabilityResponse.Status is not null)
            {
                foreach (var status in capabilityResponse.Status)
                {
                    statusDetails.Add(new CapabilityStatusDetail
                    {
                        Type = status.Type.ToString() ?? string.Empty,
                        TypeDescription = status.TypeDescription ?? string.Empty,
                        Code = (int)status.Code,
                        CodeDescription = status.CodeDescription ?? string.Empty,
                        Details = status.Details ?? string.Empty
                    });
                }
            }

            return statusDetails;
        }

        /// <summary>
        /// Both conditions must hold. The exception type name must contain SvcSessionException and
        /// the message must contain the text Error Type = 5, both compared case-insensitively as
        /// substrings. A type name that only embeds that text also matches.
        /// </summary>
        private static bool IsKnownIdempotentSessionException(Exception ex)
        {
            bool isSessionException = false;
            string exceptionTypeName = ex.GetType().Name;
            string exceptionMessage = ex.Message ?? string.Empty;

            bool hasSessionExceptionType =
                exceptionTypeName.IndexOf("SvcSessionException", StringComparison.OrdinalIgnoreCase) is >= 0;

            bool hasErrorType5Message =
                exceptionMessage.IndexOf("Error Type = 5", StringComparison.OrdinalIgnoreCase) is >= 0;

            if (hasSessionExceptionType && hasErrorType5Message)
            {
                isSessionException = true;
            }

            return isSessionException;
        }

        /// <summary>
        /// Reads a public CorrelationId property from any exception type by reflection and converts
        /// its value with ToString. Types without that property yield null.
        /// </summary>
        private static string? TryGetExceptionCorrelationId(Exception ex)
        {
            string? correlationId = null;
            PropertyInfo? correlationIdProperty = ex.GetType().GetProperty("CorrelationId", BindingFlags.Instance | BindingFlags.Public);

            if (correlationIdProperty is not null)
            {
                correlationId = correlationIdProperty.GetValue(ex)?.ToString();
            }

            return correlationId;
        }

        /// <summary>
        /// Reads optional metadata by reflection, so properties the response type lacks become null
        /// instead of failing. For the server URI and id names both spellings are tried, for
        /// example ServerURI first and then ServerUri.
        /// </summary>
        private static void ApplyCapabilityResponseMetadata(
            CapabilityRequestResult result,
            FlxDotNetClient.ICapabilityResponse capabilityResponse)
        {
            result.RenewInterval = ReadUIntProperty(capabilityResponse, "RenewInterval");
            result.IsPreview = ReadBoolProperty(capabilityResponse, "IsPreview");
            result.ConfirmationRequestNeeded = ReadBoolProperty(capabilityResponse, "ConfirmationRequestNeeded");
            result.CloneSuspect = ReadBoolProperty(capabilityResponse, "CloneSuspect");
            result.ServerName = ReadStringProperty(capabilityResponse, "ServerName");
            result.ServerUri = ReadStringProperty(capabilityResponse, "ServerURI") ?? ReadStringProperty(capabilityResponse, "ServerUri");
            result.BackupServerUri = ReadStringProperty(capabilityResponse, "BackupServerURI") ?? ReadStringProperty(capabilityResponse, "BackupServerUri");
            result.ServerInstance = ReadStringProperty(capabilityResponse, "ServerInstance");
            result.ServerId = ReadStringProperty(capabilityResponse, "ServerId") ?? ReadStringProperty(capabilityResponse, "ServerID");
        }

        /// <summary>
        /// Accepts a real bool or any value whose text parses as a bool, such as the string True.
        /// Any other value, including null, yields null.
        /// </summary>
        private static bool? ReadBoolProperty(object target, string propertyName)
        {
            bool? value = null;
            object? rawValue = ReadPropertyValue(target, propertyName);

            if (rawValue is bool typedBool)
            {
                value = typedBool;
            }
            else if (rawValue is not null && bool.TryParse(rawValue.ToString(), out var parsedBool))
            {
                value = parsedBool;
            }

            return value;
        }

        /// <summary>
        /// Accepts a real uint or text that parses as one, for example the string 3600 becomes
        /// 3600. Negative or non-numeric text yields null.
        /// </summary>
        private static uint? ReadUIntProperty(object target, string propertyName)
        {
            uint? value = null;
            object? rawValue = ReadPropertyValue(target, propertyName);

            if (rawValue is uint typedUInt)
            {
                value = typedUInt;
            }
            else if (rawValue is not null && uint.TryParse(rawValue.ToString(), out var parsedUInt))
            {
                value = parsedUInt;
            }

            return value;
        }

        /// <summary>
        /// A DateTimeOffset is converted to its UTC DateTime. A DateTime or parsed text is returned
        /// with whatever Kind it already has.
        /// </summary>
        private static DateTime? ReadDateTimeProperty(object target, string propertyName)
        {
            DateTime? value = null;
            object? rawValue = ReadPropertyValue(target, propertyName);

            if (rawValue is DateTime typedDateTime)
            {
                value = typedDateTime;
            }
            else if (rawValue is DateTimeOffset typedDateTimeOffset)
            {
                value = typedDateTimeOffset.UtcDateTime;
            }
            else if (rawValue is not null && DateTime.TryParse(rawValue.ToString(), out var parsedDateTime))
            {
                value = parsedDateTime;
            }

            return value;
        }

        /// <summary>
        /// Shared lookup for the typed readers: the value of a public instance property, or null
        /// when no such property exists.
        /// </summary>
        private static object? ReadPropertyValue(object target, string propertyName)
        {
            object? value = null;
            PropertyInfo? property = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

            if (property is not null)
            {
                value = property.GetValue(target);
            }

            return value;
        }

        /// <summary>
        /// Starts with a non-null DiagnosticMessages list, so the null-forgiving accesses in
        /// BuildConfigPayloadAsync hold until the builder's result replaces this payload.
        /// </summary>
        private static ConfigPayload CreateEmptyConfigPayload()
        {
            return new ConfigPayload
            {
                DiagnosticMessages = new List<string>()
            };
        }

        /// <summary>
        /// Starts as invalid with empty collections, so early returns and the catch can add
        /// messages without null checks.
        /// </summary>
        private static ValidationResult CreateValidationFailureResult()
        {
            return new ValidationResult
            {
                IsValid = false,
                ValidatedArtifact = null,
                ErrorMessages = new List<string>(),
                Details = new Dictionary<string, string>()
            };
        }

        /// <summary>
        /// Every string is empty and every list is empty, so a caller can tell there is no output
        /// by the null PackageBytes.
        /// </summary>
        private static ResourcePackageResult CreateResourcePackageFailureResult()
        {
            return new ResourcePackageResult
            {
                PackageBytes = null,
                DeviceRootFolderPath = string.Empty,
                ResponseType = string.Empty,
                CorrelationId = string.Empty,
                StatusMessages = new List<string>(),
                GrantedFeatures = new List<string>()
            };
        }

        /// <summary>
        /// Returns the resource text when it is present and not whitespace; otherwise it returns
        /// the key itself. An unknown key such as Progress_Text_Ten_Percent is therefore shown
        /// literally.
        /// </summary>
        private static string GetResourceText(string key)
        {
            string resourceText = key;
            var resourceValue = Resources.ResourceManager.GetString(key);

            if (!string.IsNullOrWhiteSpace(resourceValue))
            {
                resourceText = resourceValue;
            }

            return resourceText;
        }

        /// <summary>
        /// Formats with invariant culture. When only the key is returned it usually has no
        /// placeholders, so the arguments do not appear in the text.
        /// </summary>
        private static string FormatResourceText(string key, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, GetResourceText(key), args);
        }
    }
}
