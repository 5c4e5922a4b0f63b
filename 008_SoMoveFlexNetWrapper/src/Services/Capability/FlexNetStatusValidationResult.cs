/*
 * Carries the outcome of a FlexNet status check: a pass flag and, for failures, a message, status
 * code, server details and correlation text, created through the two static factories.
 */
namespace SoMoveFlexNetWrapper.Services.Capability
{
    /// <summary>
    /// Result of a FlexNet status validation.
    /// </summary>
    public sealed class FlexNetStatusValidationResult
    {
        public bool IsValid { get; set; }
        public string UserMessage { get; set; } = string.Empty;
        public string StatusCode { get; set; }  = string.Empty;
        public string ServerDetails { get; set; }  = string.Empty;
        public string CorrelationId { get; set; }  = string.Empty;

        /// <summary>
        /// Leaves every text property at its empty-string default.
        /// </summary>
        public static FlexNetStatusValidationResult Success()
        => new FlexNetStatusValidationResult { IsValid = true };

        /// <summary>
        /// Null arguments are replaced by empty strings, so results from this factory never hold
        /// null text.
        /// </summary>
        public static FlexNetStatusValidationResult Failure(
            string userMessage, string statusCode, string serverDetails, string correlationId)
            => new FlexNetStatusValidationResult
            {
                IsValid = false,
                UserMessage   = userMessage   ?? string.Empty,
                StatusCode    = statusCode    ?? string.Empty,
                ServerDetails = serverDetails ?? string.Empty,
                CorrelationId = correlationId ?? string.Empty,
            };
    }
}
