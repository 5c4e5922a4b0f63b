/*
 * Carries the outcome of a capability request, the raw server response, server fields such as
 * renew interval and URIs, and status text for display.
 */
using FlxDotNetClient;
using System;
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Capability;

/// <summary>
/// Structured result returned by wrapper capability-request operations.
/// </summary>
public sealed class CapabilityRequestResult
{
    public bool IsSuccessful { get; set; }
    /// <summary>
    /// Defaults to Failed, so a result that is never filled in reads as a failure.
    /// </summary>
    public CapabilityRequestOutcome Outcome { get; set; } = CapabilityRequestOutcome.Failed;
    public string? DeviceId { get; set; }
    public DeviceIdResolutionSource DeviceIdSource { get; set; } = DeviceIdResolutionSource.RequestFallback;
    public ICapabilityResponse? CapabilityResponse { get; set; }
    /// <summary>
    /// Empty rather than null when no error is set.
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;
    public List<string> StatusMessages { get; set; } = new();
    public List<CapabilityStatusDetail> StatusDetails { get; set; } = new();
    public string? CorrelationId { get; set; }
    public uint? RenewInterval { get; set; }
    public bool? IsPreview { get; set; }
    public bool? ConfirmationRequestNeeded { get; set; }
    public bool? CloneSuspect { get; set; }
    public string? ServerName { get; set; }
    public string? ServerUri { get; set; }
    public string? BackupServerUri { get; set; }
    public string? ServerInstance { get; set; }
    public string? ServerId { get; set; }
    public DateTime ServedTime { get; set; }
    /// <summary>
    /// Starts as an empty array, so it is not null unless assigned null.
    /// </summary>
    public byte[] ResponseBytes { get; set; } = Array.Empty<byte>();
}
