/*
 * Holds the ID formats, progress percentages and marker strings shared by wrapper code. The marker
 * arrays drive the case-insensitive substring matching in FlexNetStatusCodeHandler.
 */
namespace SoMoveFlexNetWrapper.Common;

/// <summary>
/// Shared constants for the FlexNet wrapper service foundations.
/// </summary>
public static class WrapperCommonConstants
{
    /// <summary>
    /// Matches the Tesys_ prefix followed by six colon-separated hex byte pairs in upper or lower
    /// case, e.g. Tesys_0A:1b:2C:3d:4E:5f.
    /// </summary>
    public const string DeviceIdRegexPattern = "^Tesys_(?:[0-9A-Fa-f]{2}:){5}[0-9A-Fa-f]{2}$";
    /// <summary>
    /// ACT- followed by four hyphen-separated groups of four uppercase letters or digits: 4 + 16 +
    /// 3 = 23 characters, the value of LicenseActivationIdLength.
    /// </summary>
    public const string LicenseActivationIdRegexPattern = "^ACT-[A-Z0-9]{4}(?:-[A-Z0-9]{4}){3}$";
    public const int LicenseActivationIdLength = 23;
    public const string DeviceIdPrefix = "Tesys_";
    public const string AlternateDeviceIdPrefix = "TeSys_";
    public const string CorrelationIdLabel = "CorrelationId";
    public const string CorrelationIdExceptionLabel = "CorrelationId (exception)";
    public const string IdempotentSessionExceptionType = "SvcSessionException";
    public const string IdempotentSessionErrorMarker = "Error Type = 5";
    public const int ProgressPercentTen = 10;
    public const int ProgressPercentTwentyFive = 25;
    public const int ProgressPercentForty = 40;
    public const int ProgressPercentFiftyFive = 55;
    public const int ProgressPercentSeventy = 70;
    public const int ProgressPercentEightyFive = 85;
    public const int ProgressPercentNinetyFive = 95;
    public const int ProgressPercentHundred = 100;
    /// <summary>
    /// Searched in this order as substrings of a status text, and each entry also names a resource.
    /// Each prefixed FLX_MS_CODE_ id comes before its bare form, because text containing
    /// FLX_MS_CODE_HOST_ID_INVALID also contains HOST_ID_INVALID.
    /// </summary>
    public static readonly string[] StatusCodeResourceIds =
    [
        "FLX_MS_CODE_ACTIVATION_ID_INVALID",
        "FLX_MS_CODE_RIGHTS_ID_INVALID",
        "ACTIVATION_ID_INVALID",
        "RIGHTS_ID_INVALID",
        "FLX_MS_CODE_NOT_REGISTERED_ON_SERVER",
        "FLX_MS_CODE_HOST_ID_INVALID",
        "FLX_MS_CODE_DEVICE_ID_INVALID",
        "NOT_REGISTERED_ON_SERVER",
        "HOST_ID_INVALID",
        "DEVICE_ID_INVALID",
        "FLX_MS_CODE_ACTIVATION_ID_UNAVAILABLE",
        "FLX_MS_CODE_RIGHTS_ID_UNAVAILABLE",
        "FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT",
        "ACTIVATION_ID_UNAVAILABLE",
        "RIGHTS_ID_UNAVAILABLE",
        "FEATURE_COUNT_INSUFFICIENT"
    ];
    /// <summary>
    /// A status must contain one of these before the consumed, requested and explicit markers below
    /// can mark it as an idempotent re-activation.
    /// </summary>
    public static readonly string[] UnavailableMarkers =
    [
        "ACTIVATION_ID_UNAVAILABLE",
        "RIGHTS_ID_UNAVAILABLE",
        "FLX_MS_CODE_ACTIVATION_ID_UNAVAILABLE",
        "FLX_MS_CODE_RIGHTS_ID_UNAVAILABLE"
    ];
    /// <summary>
    /// Consumed=1 also matches inside OldConsumed=1, since matching is by substring.
    /// </summary>
    public static readonly string[] IdempotentConsumedMarkers =
    [
        "OldConsumed=1",
        "Consumed=1"
    ];
    public static readonly string[] IdempotentRequestedMarkers =
    [
        "OldRequested=1",
        "Requested=1"
    ];
    public static readonly string[] IdempotentExplicitMarkers =
    [
        "already",
        "previous"
    ];
    public static readonly string[] TextFallbackNoSeatMarkers =
    [
        "activation id copies exceeds available copies",
        "copies exceeds available copies",
        "insufficient feature count"
    ];
}
