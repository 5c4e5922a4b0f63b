using SoMoveFlexNetWrapper.Models.Security;
using System;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Internal data structure to hold loaded package payload and signature content.
    /// </summary>
    internal sealed class PackageSignatureContent
    {
        /// <summary>
        /// Gets or sets a value indicating whether the value is successful.
        /// </summary>
        public bool IsSuccessful { get; set; }
        /// <summary>
        /// Gets or sets the value of ErrorMessage.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the value of PayloadBytes.
        /// </summary>
        public byte[] PayloadBytes { get; set; } = Array.Empty<byte>();
        /// <summary>
        /// Gets or sets the value of SignatureBytes.
        /// </summary>
        public byte[] SignatureBytes { get; set; } = Array.Empty<byte>();
        /// <summary>
        /// Gets or sets the value of PackageFormat.
        /// </summary>
        public string PackageFormat { get; set; } = string.Empty;
    }
}
