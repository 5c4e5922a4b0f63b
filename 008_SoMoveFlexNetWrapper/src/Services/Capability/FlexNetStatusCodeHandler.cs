/*
 * Reads the status list of a FlexNet capability response to produce a pass/fail result,
 * idempotency notes and diagnostic lines. Each status is flattened to "code | description |
 * details" and searched case-insensitively for marker strings from WrapperCommonConstants. An
 * unavailable activation whose details show it was already consumed counts as idempotent and maps
 * to no error. Other statuses get their message from a matching status-id resource, then from
 * seat-shortage text, then from numeric code 14.
 */
using FlxDotNetClient;
using SoMoveFlexNetWrapper.Common;
using SoMoveFlexNetWrapper.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SoMoveFlexNetWrapper.Services.Capability;

/// <summary>
/// Handles FlexNet status code validation and maps server statuses to user-friendly messages.
/// </summary>
public static class FlexNetStatusCodeHandler
{
    /// <summary>
    /// Used only when neither text search in MapStatusCodeToUserMessage found anything.
    /// </summary>
    private const int FeatureCountInsufficientCode = 14;
    /// <summary>
    /// Validates a capability response against configured acceptable status codes.
    /// Returns the first unacceptable status message, if any.
    /// </summary>
    public static FlexNetStatusValidationResult ValidateCapabilityResponse(ICapabilityResponse response)
    {
        // Starts as success, so a response with a null or empty status list passes.
        var result = FlexNetStatusValidationResult.Success();

        try
        {
            if (response is not null)
            {
                var statuses = response.Status;
                if (statuses is { Count: > 0 })
                {
                    foreach (var status in statuses)
                    {
                        // After the first failure, later statuses are skipped, so the result
                        // reports the first status that maps to a message.
                        if (!result.IsValid)
                        {
                            continue;
                        }

                        var mappedMessage = MapStatusCodeToUserMessage(status);
                        if (!string.IsNullOrWhiteSpace(mappedMessage))
                        {
                            result = FlexNetStatusValidationResult.Failure(
                                mappedMessage,
                                status.CodeDescription,
                                status.Details,
                                response.CorrelationId);
                        }
                    }
                }
            }
            else
            {
                // A null response fails with the no-entries text and empty other fields.
                result = FlexNetStatusValidationResult.Failure(
                    GetResourceText(nameof(Resources.Status_NoEntriesReturned)),
                    string.Empty,
                    string.Empty,
                    string.Empty);
            }
        }
        catch (Exception ex)
        {
            // An exception while reading statuses becomes a failure carrying its message.
            result = FlexNetStatusValidationResult.Failure(
                ex.Message,
                string.Empty,
                string.Empty,
                string.Empty);
        }

        return result;
    }

    /// <summary>
    /// Identifies idempotent marker statuses that should be treated as recoverable/informational.
    /// </summary>
    public static IEnumerable<string> GetIdempotentStatusNotes(ICapabilityResponse response)
    {
        var notes = new List<string>();

        try
        {
            var statuses = response?.Status;
            if (statuses is { Count: > 0 })
            {
                foreach (var status in statuses)
                {
                    // Builds the same combined text as BuildCombinedStatusText, so notes appear
                    // for exactly the statuses that MapStatusCodeToUserMessage treats as
                    // idempotent.
                    var code = status.Code.ToString() ?? string.Empty;
                    var description = status.CodeDescription ?? string.Empty;
                    var details = status.Details ?? string.Empty;
                    var combined = string.Join(" | ", code, description, details);

                    if (IsAlreadyActivatedStatus(status, combined, details))
                    {
                        // Adds one note per matching status, so duplicate notes are possible.
                        notes.Add(GetResourceText(nameof(Resources.Status_IdempotentActivationDetected)));
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        return notes;
    }

    /// <summary>
    /// Formats all returned server statuses for diagnostics/logging and UI details.
    /// </summary>
    public static IEnumerable<string> GetDetailedStatusInfo(ICapabilityResponse response)
    {
        var details = new List<string>();

        try
        {
            var statuses = response?.Status;
            if (statuses is not { Count: > 0 })
            {
                // No statuses gives exactly one line, the no-entries text.
                details.Add(GetResourceText(nameof(Resources.Status_NoEntriesReturned)));
                return details;
            }

            foreach (var status in statuses)
            {
                // If the format resource is missing, GetResourceText returns the key, which has no
                // placeholders, so each line becomes the bare key text.
                details.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    GetResourceText(nameof(Resources.Status_Detail_Format)),
                    status.TypeDescription,
                    (int)status.Code,
                    status.CodeDescription,
                    status.Details));
            }
        }
        catch (Exception)
        {
        }

        return details;
    }

    /// <summary>
    /// Returns null, meaning not an error, for a null status, an idempotent re-activation, or text
    /// and code that match nothing.
    /// </summary>
    private static string? MapStatusCodeToUserMessage(IResponseStatus status)
    {
        string? resolvedMessage = null;

        if (status is not null)
        {
            var details = status.Details ?? string.Empty;
            var combined = BuildCombinedStatusText(status, details);

            if (!IsAlreadyActivatedStatus(status, combined, details))
            {
                var byCodeResource = ResolveMessageFromCodeResource(combined);
                var byTextMarkers = ResolveMessageFromTextMarkers(combined);

                if (!string.IsNullOrWhiteSpace(byCodeResource))
                {
                    resolvedMessage = byCodeResource;
                }
                else if (!string.IsNullOrWhiteSpace(byTextMarkers))
                {
                    resolvedMessage = byTextMarkers;
                }
                else if (status.Code == (MessageStatusCode)FeatureCountInsufficientCode)
                {
                    resolvedMessage = GetResourceText(nameof(Resources.FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT));
                }
            }
        }

        return resolvedMessage;
    }

    /// <summary>
    /// The unavailable marker is searched in the whole combined text and the other markers only in
    /// details. Example: ACTIVATION_ID_UNAVAILABLE with details "OldConsumed=1 OldRequested=1" is
    /// true; with details "Consumed=1" alone it is false and goes on to error mapping.
    /// </summary>
    private static bool IsAlreadyActivatedStatus(IResponseStatus status, string combined, string details)
    {
        var isIdempotentAlreadyActivated = false;

        if (ContainsAnyMarker(combined, WrapperCommonConstants.UnavailableMarkers))
        {
            var hasConsumedSuccess = ContainsAnyMarker(details, WrapperCommonConstants.IdempotentConsumedMarkers);
            var hasRequestedSuccess = ContainsAnyMarker(details, WrapperCommonConstants.IdempotentRequestedMarkers);
            var hasExplicitAlreadySuccess = ContainsAnyMarker(details, WrapperCommonConstants.IdempotentExplicitMarkers);
            // Matching is by substring, so "previously" counts as an explicit marker.
            isIdempotentAlreadyActivated = hasConsumedSuccess && (hasRequestedSuccess || hasExplicitAlreadySuccess);
        }

        return isIdempotentAlreadyActivated;
    }

    private static string BuildCombinedStatusText(IResponseStatus status, string details)
    {
        var code = status.Code.ToString() ?? string.Empty;
        var description = status.CodeDescription ?? string.Empty;
        return string.Join(" | ", code, description, details);
    }

    /// <summary>
    /// Each id is both a search string and a resource key. The first id in array order that is
    /// found in the text and has a non-blank resource wins; a found id with no resource falls
    /// through to later ids.
    /// </summary>
    private static string? ResolveMessageFromCodeResource(string combinedStatus)
    {
        string? resolvedMessage = null;

        foreach (var codeName in WrapperCommonConstants.StatusCodeResourceIds)
        {
            // True when the id must be skipped, because a message is already chosen or the id does
            // not occur in the text.
            var hasMatchingCode = !string.IsNullOrWhiteSpace(resolvedMessage) ||
                combinedStatus.IndexOf(codeName, StringComparison.OrdinalIgnoreCase) < 0;

            if (!hasMatchingCode)
            {
                var candidateMessage = Resources.ResourceManager.GetString(codeName);
                if (!string.IsNullOrWhiteSpace(candidateMessage))
                {
                    resolvedMessage = candidateMessage;
                }
            }
        }

        return resolvedMessage;
    }

    private static string? ResolveMessageFromTextMarkers(string combinedStatus)
    {
        string? resolvedMessage = null;

        if (ContainsAnyMarker(combinedStatus, WrapperCommonConstants.TextFallbackNoSeatMarkers))
        {
            resolvedMessage = GetResourceText(nameof(Resources.FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT));
        }

        return resolvedMessage;
    }

    /// <summary>
    /// Returns false for an empty marker list, and once a marker matches the remaining markers are
    /// not searched.
    /// </summary>
    private static bool ContainsAnyMarker(string text, IEnumerable<string> markers)
    {
        var hasMarker = false;

        foreach (var marker in markers)
        {
            if (!hasMarker)
            {
                hasMarker = text.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        return hasMarker;
    }

    /// <summary>
    /// Falls back to the key itself when the resource is missing or blank, so the result is never
    /// null.
    /// </summary>
    private static string GetResourceText(string key)
    {
        string resolvedText;
        var resourceText = Resources.ResourceManager.GetString(key);
        if (!string.IsNullOrWhiteSpace(resourceText))
        {
            resolvedText = resourceText;
        }
        else
        {
            resolvedText = key;
        }

        return resolvedText;
    }
}
