/*
 * Defines internal string ids for per-environment identity entries (Prod, UAT, PreProd) and a
 * hashing key.
 */
namespace SoMoveFlexNetWrapper.Services.Provisioning;

internal static class FlexNetDataIds
{
    internal const string IdentityProd = "IDENTITY_PROD";
    internal const string IdentityUat = "IDENTITY_UAT";
    internal const string IdentityPreProd = "IDENTITY_PREPROD";
    internal const string HashingKey = "HASHING_KEY";
}
