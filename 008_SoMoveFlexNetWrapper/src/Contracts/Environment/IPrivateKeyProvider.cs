using System.Threading.Tasks;

namespace SoMoveFlexNetWrapper.Contracts.Environment;

/// <summary>
/// Supplies private key material through a provider-neutral abstraction.
/// </summary>
public interface IPrivateKeyProvider
{
    string ProviderName { get; }

    /// <summary>
    /// Check availability before requesting the key bytes.
    /// </summary>
    Task<bool> IsAvailableAsync();

    Task<byte[]> GetKeyBytesAsync();
}
