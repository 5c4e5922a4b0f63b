/*
 * Exposes the store's HASHING_KEY value as key bytes behind an asynchronous interface, although
 * both methods run synchronously and return completed tasks. Availability is probed by reading the
 * key, checking its length and zeroing the bytes that were read.
 */
using System;
using System.Threading.Tasks;

using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Contracts.Provisioning;

namespace SoMoveFlexNetWrapper.Services.Provisioning
{
    public sealed class CertificateManagerPrivateKeyProvider : IPrivateKeyProvider
    {
        private const string SecureDataStoreProviderName = "CertificateManagerDataStore";

        private readonly ISecureDataStore secureDataStore;

        /// <summary>
        /// A null store is kept as null, which makes both methods report no key instead of
        /// throwing.
        /// </summary>
        public CertificateManagerPrivateKeyProvider(ISecureDataStore secureDataStore)
        {
            try
            {
                if (secureDataStore != null)
                {
                    this.secureDataStore = secureDataStore;
                }
                else
                {
                    this.secureDataStore = null;
                }
            }
            catch (Exception)
            {
                this.secureDataStore = null;
            }
        }

        public string ProviderName
        {
            get
            {
                return SecureDataStoreProviderName;
            }
        }

        public Task<bool> IsAvailableAsync()
        {
            bool available = false;
            byte[] keyBytes = Array.Empty<byte>();

            try
            {
                if (secureDataStore != null && secureDataStore.IsAvailable)
                {
                    // The bytes read for this check are zeroed in the finally block. The stored
                    // value is untouched when the store returns copies, as
                    // CertificateManagerDataStore does.
                    keyBytes = secureDataStore.GetValue("HASHING_KEY");
                    available = keyBytes != null && keyBytes.Length > 0;
                }
            }
            catch (Exception)
            {
                available = false;
            }
            finally
            {
                ClearSensitiveBytes(keyBytes);
            }

            return Task.FromResult<bool>(available);
        }

        /// <summary>
        /// Returns the key without clearing it, so the caller holds this array and is left to zero
        /// it. An unavailable store or a missing key gives an empty array, never null.
        /// </summary>
        public Task<byte[]> GetKeyBytesAsync()
        {
            byte[] keyBytes = Array.Empty<byte>();

            try
            {
                if (secureDataStore != null && secureDataStore.IsAvailable)
                {
                    keyBytes = secureDataStore.GetValue("HASHING_KEY");

                    if (keyBytes == null || keyBytes.Length == 0)
                    {
                        keyBytes = Array.Empty<byte>();
                    }
                }
            }
            catch (Exception)
            {
                // Bytes obtained before a failure are zeroed before being replaced with an empty
                // array.
                ClearSensitiveBytes(keyBytes);
                keyBytes = Array.Empty<byte>();
            }

            return Task.FromResult<byte[]>(keyBytes);
        }

        private static void ClearSensitiveBytes(byte[] sensitiveBytes)
        {
            try
            {
                if (sensitiveBytes != null && sensitiveBytes.Length > 0)
                {
                    Array.Clear(sensitiveBytes, 0, sensitiveBytes.Length);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
