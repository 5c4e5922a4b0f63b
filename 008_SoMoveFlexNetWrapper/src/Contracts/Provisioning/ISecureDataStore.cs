namespace SoMoveFlexNetWrapper.Contracts.Provisioning;

/// <summary>
/// Read access to device identity data required for provisioning.
/// </summary>
public interface ISecureDataStore
{
    /// <summary>
    /// Check this before calling GetValue with a data id.
    /// </summary>
    bool IsAvailable { get; }

    byte[] GetValue(string dataId);
}
