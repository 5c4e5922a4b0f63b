using System;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Represents a certificate detail element from the chain validation result.
    /// </summary>
    public sealed class CmsChainElement
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the subject distinguished name of the certificate.
        /// </summary>
        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the issuer distinguished name of the certificate.
        /// </summary>
        public string Issuer { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the thumbprint (hash) of the certificate.
        /// </summary>
        public string Thumbprint { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the start of the certificate's validity period.
        /// </summary>
        public DateTime NotBefore { get; set; }

        /// <summary>
        /// Gets or sets the end of the certificate's validity period.
        /// </summary>
        public DateTime NotAfter { get; set; }

        /// <summary>
        /// Gets or sets the overall status of the certificate in the chain.
        /// </summary>
        public string Status { get; set; } = "Unknown";

        #endregion
    }
}
