/*
 * Declares two exception types: one for licensing failures that keeps optional status, server and
 * correlation strings and renders them as diagnostic text, and one for invalid input that records
 * a field name.
 */
using System;

namespace SoMoveFlexNetWrapper.Services.Common
{
    public class LicensingException : Exception
    {
        public string StatusCode { get; }
        public string ServerDetails { get; }
        public string CorrelationId { get; }

        /// <summary>
        /// The message goes to the base Exception, so Message and GetUserMessage both return it,
        /// and any omitted extras stay null.
        /// </summary>
        public LicensingException(string userMessage, string statusCode = null, string serverDetails = null, string correlationId = null)
            : base(userMessage)
        {
            StatusCode = statusCode;
            ServerDetails = serverDetails;
            CorrelationId = correlationId;
        }

        public string GetUserMessage() => Message;

        /// <summary>
        /// Adds a line for each extra only when it is non-empty; a status of "403" with nothing
        /// else yields "User Message: ...\nStatus Code: 403".
        /// </summary>
        public string GetDiagnosticInfo()
        {
            var diagnostics = $"User Message: {Message}";

            if (!string.IsNullOrEmpty(StatusCode))
            {
                diagnostics += $"\nStatus Code: {StatusCode}";
            }

            if (!string.IsNullOrEmpty(ServerDetails))
            {
                diagnostics += $"\nServer Details: {ServerDetails}";
            }

            if (!string.IsNullOrEmpty(CorrelationId))
            {
                diagnostics += $"\nCorrelation ID: {CorrelationId}";
            }

            return diagnostics;
        }

        /// <summary>
        /// Replaces the default output of type name, message and stack trace with the diagnostic
        /// text.
        /// </summary>
        public override string ToString() => GetDiagnosticInfo();
    }

    public class ValidationException : Exception
    {
        public string FieldName { get; }

        public ValidationException(string message, string fieldName = null)
            : base(message)
        {
            FieldName = fieldName;
        }
    }
}
