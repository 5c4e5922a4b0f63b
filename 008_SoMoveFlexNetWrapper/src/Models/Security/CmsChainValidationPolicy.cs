using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace SoMoveFlexNetWrapper.Models.Security;

/// <summary>
/// Defines X509 chain validation behavior for CMS signature verification.
/// </summary>
public sealed class CmsChainValidationPolicy
{
    /// <summary>
    /// Revocation behavior for chain building.
    /// </summary>
    public X509RevocationMode RevocationMode { get; set; }

    /// <summary>
    /// Whether to enforce chain trust (issuer path + trust status).
    /// </summary>
    public bool RequireChainTrust { get; set; } = true;

    /// <summary>
    /// Optional X509 verification flags.
    /// </summary>
    public X509VerificationFlags VerificationFlags { get; set; } = X509VerificationFlags.NoFlag;

    /// <summary>
    /// Optional maximum chain depth (-1 = unlimited).
    /// </summary>
    public int MaxChainDepth { get; set; } = -1;

    /// <summary>
    /// Whether to reject weak cryptographic algorithms for chain validation.
    /// </summary>
    public bool RejectWeakSignatureAlgorithms { get; set; } = true;

    /// <summary>
    /// Optional allowlist of signer certificate thumbprints.
    /// </summary>
    public HashSet<string>? AllowedSignerThumbprints { get; set; }

    /// <summary>
    /// Optional allowlist of issuer certificate thumbprints.
    /// </summary>
    public HashSet<string>? AllowedIssuerThumbprints { get; set; }

    /// <summary>
    /// Optional allowlist of root certificate thumbprints.
    /// </summary>
    public HashSet<string>? AllowedRootThumbprints { get; set; }

    /// <summary>
    /// Compact summary for logs. Pinned sets show only their counts, never thumbprints, and
    /// VerificationFlags is left out.
    /// </summary>
    public override string ToString()
    {
        List<string> parts =
        [
            $"ChainTrust={RequireChainTrust}",
            $"RevocationMode={RevocationMode}",
            $"MaxDepth={MaxChainDepth}",
            $"RejectWeak={RejectWeakSignatureAlgorithms}"
        ];

        // The null-conditional Count makes a null set and an empty set both skip this entry.
        if (AllowedSignerThumbprints?.Count > 0)
        {
            parts.Add($"SignerPinned={AllowedSignerThumbprints.Count}");
        }

        if (AllowedIssuerThumbprints?.Count > 0)
        {
            parts.Add($"IssuerPinned={AllowedIssuerThumbprints.Count}");
        }

        if (AllowedRootThumbprints?.Count > 0)
        {
            parts.Add($"RootPinned={AllowedRootThumbprints.Count}");
        }

        return $"CmsChainPolicy({string.Join(", ", parts)})";
    }

    /// <summary>
    /// Strict policy defaults for deterministic offline CMS validation.
    /// </summary>
    public static CmsChainValidationPolicy OfflineDeterministic() => new()
    {
        RequireChainTrust = true,
        RevocationMode = X509RevocationMode.NoCheck,
        VerificationFlags = X509VerificationFlags.NoFlag,
        RejectWeakSignatureAlgorithms = true
    };

    /// <summary>
    /// Signature-only policy (legacy compatibility).
    /// </summary>
    public static CmsChainValidationPolicy SignatureOnly() => new()
    {
        RequireChainTrust = false,
        RevocationMode = X509RevocationMode.NoCheck,
        RejectWeakSignatureAlgorithms = false
    };

    /// <summary>
    /// Production-oriented strict default with optional pinning and bounded depth.
    /// </summary>
    public static CmsChainValidationPolicy StrictProduction(
        IEnumerable<string>? allowedSignerThumbprints = null,
        IEnumerable<string>? allowedIssuerThumbprints = null,
        IEnumerable<string>? allowedRootThumbprints = null)
    {
        // The sets are copied with case-insensitive comparison, so thumbprints match in either hex
        // case and later changes to the caller's sequences have no effect. A null argument leaves
        // that level unpinned, while an empty sequence gives an empty set. Depth is capped at 3
        // here, whereas the other presets keep -1. None of the three presets checks revocation.
        return new CmsChainValidationPolicy
        {
            RequireChainTrust = true,
            RevocationMode = X509RevocationMode.NoCheck,
            VerificationFlags = X509VerificationFlags.NoFlag,
            RejectWeakSignatureAlgorithms = true,
            MaxChainDepth = 3,
            AllowedSignerThumbprints = allowedSignerThumbprints is null
                ? null
                : new HashSet<string>(allowedSignerThumbprints, StringComparer.OrdinalIgnoreCase),
            AllowedIssuerThumbprints = allowedIssuerThumbprints is null
                ? null
                : new HashSet<string>(allowedIssuerThumbprints, StringComparer.OrdinalIgnoreCase),
            AllowedRootThumbprints = allowedRootThumbprints is null
                ? null
                : new HashSet<string>(allowedRootThumbprints, StringComparer.OrdinalIgnoreCase)
        };
    }
}
