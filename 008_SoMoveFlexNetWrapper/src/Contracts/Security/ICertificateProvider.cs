using System.Security.Cryptography.X509Certificates;

namespace SoMoveFlexNetWrapper.Contracts.Security;

/// <summary>
/// Provides trusted certificates used for FlexNet activation.
/// </summary>
public interface ICertificateProvider
{
    /// <summary>
    /// Gets the trusted certificates collection.
    /// </summary>
    /// <returns>Collection of trusted certificates.</returns>
    X509Certificate2Collection GetTrustedCertificates();
    
    /// <summary>
    /// Checks if the certificate provider is available.
    /// </summary>
    /// <returns>True if certificates are available; otherwise, false.</returns>
    bool IsAvailable();

    /// <summary>
    /// Gets the diagnostic information about the provider.
    /// </summary>
    /// <returns>Diagnostic information string.</returns>
    string GetDiagnostics();
}
