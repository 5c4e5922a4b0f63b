using System;
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Represents the result of certificate chain validation during CMS verification.
    /// </summary>
    public sealed class CmsChainValidationResult
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the validation succeeded.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the optional error message describing why chain validation failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the collection of diagnostic messages from chain validation.
        /// Diagnostic messages are populated for both success and failure scenarios, providing
        /// a complete trail of validation steps and decisions made during chain verification.
        /// </summary>
        public List<string> DiagnosticMessages { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the chain elements for detailed analysis. Chain elements contain information
        /// about each certificate in the trusted chain including its status. Only populated if
        /// chain validation succeeded.
        /// </summary>
        public List<CmsChainElement> ChainElements { get; set; }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates a failed validation result with the specified error message.
        /// </summary>
        /// <param name="errorMessage">The reason why validation failed.</param>
        /// <returns>A new failed validation result.</returns>
        public static CmsChainValidationResult Failure(string errorMessage)
        {
            // A null message becomes empty, so a failure built here never has a null ErrorMessage.
            // The same text is also the first diagnostic, so the trail alone shows why.
            CmsChainValidationResult result = new CmsChainValidationResult();

            try
            {
                result.IsValid = false;
                result.ErrorMessage = errorMessage ?? string.Empty;
                result.DiagnosticMessages.Add(result.ErrorMessage);
            }
            catch (Exception exceptionDetail)
            {
                // If filling in throws, a result is still returned, marked invalid, with the
                // exception text as the error.
                result.IsValid = false;
                result.ErrorMessage = exceptionDetail.Message;
            }

            return result;
        }

        /// <summary>
        /// Creates a successful validation result.
        /// </summary>
        /// <returns>A new successful validation result.</returns>
        public static CmsChainValidationResult Success()
        {
            // On success ErrorMessage stays null; the single diagnostic records the outcome for
            // readers of the trail.
            CmsChainValidationResult result = new CmsChainValidationResult();

            try
            {
                result.IsValid = true;
                result.DiagnosticMessages.Add("Chain validation successful.");
            }
            catch (Exception exceptionDetail)
            {
                result.IsValid = false;
                result.ErrorMessage = exceptionDetail.Message;
            }

            return result;
        }

        #endregion
    }
}
