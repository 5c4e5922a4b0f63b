using SoMoveFlexNetWrapper.Services.Security;
using System;
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Security;

/// <summary>
/// Result of CMS/PKCS7 signature validation
/// </summary>
public sealed class CmsSignatureValidationResult
{
    /// <summary>
    /// Indicates whether the signature is valid
    /// </summary>
    public bool IsValid { get; set; }
    
    /// <summary>
    /// Error message if validation failed
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;
    
    /// <summary>
    /// Signer certificate subject (if signature is valid)
    /// </summary>
    public string SignerCertificateSubject { get; set; } = string.Empty;
    
    /// <summary>
    /// Signature timestamp (if available and valid)
    /// </summary>
    public DateTime? SignatureTimestamp { get; set; }

    /// <summary>
    /// Diagnostic details without leaking private material.
    /// </summary>
    public List<string> DiagnosticMessages { get; set; } = new();

    /// <summary>
    /// Structured X509 chain-validation diagnostics.
    /// </summary>
    public CmsChainValidationResult ChainValidationResult { get; set; } = new();
    
    /// <summary>
    /// Creates a successful validation result
    /// </summary>
    public static CmsSignatureValidationResult Success(string signerSubject, DateTime? timestamp = null)
    {
        // Leaves ErrorMessage empty and gives fresh DiagnosticMessages and ChainValidationResult
        // instances, so callers can add to them without null checks. The timestamp stays null
        // unless one is passed.
        return new CmsSignatureValidationResult
        {
            IsValid = true,
            SignerCertificateSubject = signerSubject,
            SignatureTimestamp = timestamp
        };
    }
    
    /// <summary>
    /// Creates a failed validation result
    /// </summary>
    public static CmsSignatureValidationResult Failure(string errorMessage)
    {
        // Leaves the signer subject empty and the timestamp null; the message is stored as given.
        return new CmsSignatureValidationResult
        {
            IsValid = false,
            ErrorMessage = errorMessage
        };
    }
}
