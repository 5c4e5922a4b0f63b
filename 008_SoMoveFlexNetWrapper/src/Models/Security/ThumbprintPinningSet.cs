using System;
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Models.Security;

/// <summary>
/// Optional pinning constraints applied during CMS chain validation.
/// </summary>
public sealed class ThumbprintPinningSet
{
    /// <summary>
    /// Allowed signer certificate thumbprints.
    /// </summary>
    public HashSet<string> SignerThumbprints { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Allowed issuer certificate thumbprints.
    /// </summary>
    public HashSet<string> IssuerThumbprints { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Allowed root certificate thumbprints.
    /// </summary>
    public HashSet<string> RootThumbprints { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True when any thumbprint constraints are configured.
    /// </summary>
    public bool HasAnyPins =>
        SignerThumbprints.Count > 0 ||
        IssuerThumbprints.Count > 0 ||
        RootThumbprints.Count > 0;
}
