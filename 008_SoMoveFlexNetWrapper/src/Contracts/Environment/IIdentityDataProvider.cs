namespace SoMoveFlexNetWrapper.Contracts.Environment;

/// <summary>
/// Supplies identity data required for device identity derivation.
/// </summary>
public interface IIdentityDataProvider
{
    /// <summary>
    /// Raw bytes; the contract sets no length or encoding.
    /// </summary>
    byte[] GetIdentityData();
}
