using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using SoMoveFlexNetWrapper.Contracts.Environment;

namespace SoMoveFlexNetWrapper.Services.Packaging
{
    /// <summary>
    /// FlexNet hashing utility used by the Wrapper's CONFIG-side credential builder.
    /// This class does MAC ID + private key hashing only.
    /// It does not know anything about zip/package editing.
    /// </summary>
    public class MacIdHasher
    {
        /// <summary>
        /// Same encoding as ConfigPayloadBuilder. For the same input, files written here and
        /// payload bytes built there are byte-identical.
        /// </summary>
        private const string CredentialFileEncodingName = "utf-16le";
        private readonly IPrivateKeyProvider keyProvider;

        public MacIdHasher(IPrivateKeyProvider keyProvider)
        {
            try
            {
                if (keyProvider == null)
                {
                    this.keyProvider = null;
                    return;
                }

                this.keyProvider = keyProvider;
            }
            catch (Exception)
            {
                this.keyProvider = null;
            }
        }

        /// <summary>
        /// Returns an empty array, never null or an exception, when the MAC ID is blank, the
        /// provider is missing, the key is empty or hashing fails. Example: 16 MD5 bytes become 32
        /// hex characters, then 64 UTF-16LE bytes.
        /// </summary>
        public async Task<byte[]> GenerateCredentialBytesAsync(string macId)
        {
            byte[] credentialBytes = Array.Empty<byte>();
            byte[] keyBytes = Array.Empty<byte>();
            try
            {
                if (!ValidateCredentialRequest(macId))
                {
                    return credentialBytes;
                }

                keyBytes = await keyProvider.GetKeyBytesAsync().ConfigureAwait(false);
                if (keyBytes == null || keyBytes.Length == 0)
                {
                    return credentialBytes;
                }

                string hashHex = GenerateLegacyMd5Hash(macId, keyBytes);
                if (string.IsNullOrWhiteSpace(hashHex))
                {
                    return credentialBytes;
                }

                Encoding credentialEncoding = Encoding.GetEncoding(CredentialFileEncodingName);
                credentialBytes = credentialEncoding.GetBytes(hashHex);
            }
            catch (Exception)
            {
                credentialBytes = Array.Empty<byte>();
            }
            finally
            {
                // The key array from the provider is zeroed here, so a provider must hand out a
                // fresh array on each call rather than one it keeps.
                ClearSensitiveBytes(keyBytes);
            }

            return credentialBytes;
        }

        public async Task<bool> GenerateCredentialFileAsync(string macId, string filePath)
        {
            bool success = false;
            byte[] credentialBytes = Array.Empty<byte>();
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !ValidateCredentialRequest(macId))
                {
                    return false;
                }

                credentialBytes = await GenerateCredentialBytesAsync(macId).ConfigureAwait(false);
                if (credentialBytes == null || credentialBytes.Length == 0)
                {
                    return false;
                }

                // Replaces an existing file. Only the raw UTF-16LE hash text is written, with no
                // byte-order mark.
                File.WriteAllBytes(filePath, credentialBytes);
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                // The written bytes are zeroed once the write is done or has failed.
                ClearSensitiveBytes(credentialBytes);
            }

            return success;
        }

        /// <summary>
        /// Argument order is file path first, unlike GenerateCredentialFileAsync. A missing file,
        /// blank MAC ID or missing provider returns false.
        /// </summary>
        public async Task<bool> VerifyCredentialFileAsync(string filePath, string macId)
        {
            bool isValid = false;
            byte[] storedCredentialBytes = Array.Empty<byte>();
            byte[] computedCredentialBytes = Array.Empty<byte>();
            try
            {
                if (!ValidateCredentialFileRequest(filePath, macId))
                {
                    return false;
                }

                // The stored file is compared byte for byte. A trailing newline or lowercase hex
                // does not match even when the hash text is otherwise the same.
                storedCredentialBytes = File.ReadAllBytes(filePath);
                computedCredentialBytes = await GenerateCredentialBytesAsync(macId).ConfigureAwait(false);

                if (storedCredentialBytes == null || storedCredentialBytes.Length == 0 ||
                    computedCredentialBytes == null || computedCredentialBytes.Length == 0)
                {
                    return false;
                }

                isValid = AreCredentialBytesEqual(storedCredentialBytes, computedCredentialBytes);
            }
            catch (Exception)
            {
                isValid = false;
            }
            finally
            {
                ClearSensitiveBytes(storedCredentialBytes);
                ClearSensitiveBytes(computedCredentialBytes);
            }

            return isValid;
        }

        /// <summary>
        /// Runs synchronously and returns null for a blank path, a missing file or a read error.
        /// Trim drops surrounding whitespace that VerifyCredentialFileAsync would not tolerate.
        /// </summary>
        public Task<string> ReadStoredHashAsync(string filePath)
        {
            string storedHash = null;
            byte[] storedCredentialBytes = Array.Empty<byte>();
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                {
                    return Task.FromResult<string>(null);
                }

                Encoding credentialEncoding = Encoding.GetEncoding(CredentialFileEncodingName);
                storedCredentialBytes = File.ReadAllBytes(filePath);
                storedHash = credentialEncoding.GetString(storedCredentialBytes).Trim();
            }
            catch (Exception)
            {
                storedHash = null;
            }
            finally
            {
                ClearSensitiveBytes(storedCredentialBytes);
            }

            return Task.FromResult(storedHash);
        }

        private bool ValidateCredentialRequest(string macId)
        {
            bool isValid = !string.IsNullOrWhiteSpace(macId) && keyProvider != null;

            return isValid;
        }

        private bool ValidateCredentialFileRequest(string filePath, string macId)
        {
            bool isValid = !string.IsNullOrWhiteSpace(filePath) &&
                           File.Exists(filePath) &&
                           !string.IsNullOrWhiteSpace(macId) &&
                           keyProvider != null;

            return isValid;
        }

        /// <summary>
        /// The input is the key bytes followed by the UTF-8 MAC ID, with no separator, and swapping
        /// the order changes every hash. Example: a 10-byte key and "Tesys_01" give an 18-byte
        /// input.
        /// </summary>
        private static string GenerateLegacyMd5Hash(string macId, byte[] keyBytes)
        {
            string hashHex = string.Empty;
            byte[] macIdBytes = Array.Empty<byte>();
            byte[] combinedInput = Array.Empty<byte>();
            byte[] md5HashBytes = Array.Empty<byte>();
            try
            {
                if (string.IsNullOrWhiteSpace(macId) || keyBytes == null || keyBytes.Length == 0)
                {
                    return hashHex;
                }

                macIdBytes = Encoding.UTF8.GetBytes(macId);
                combinedInput = new byte[keyBytes.Length + macIdBytes.Length];
                Buffer.BlockCopy(keyBytes, 0, combinedInput, 0, keyBytes.Length);
                Buffer.BlockCopy(macIdBytes, 0, combinedInput, keyBytes.Length, macIdBytes.Length);

                using (MD5 md5 = MD5.Create())
                {
                    md5HashBytes = md5.ComputeHash(combinedInput);
                }

                if (md5HashBytes != null && md5HashBytes.Length > 0)
                {
                    // BitConverter gives "0A-1B-..."; removing the dashes and upper-casing yields
                    // 32 characters such as "0A1B...".
                    hashHex = BitConverter.ToString(md5HashBytes)
                        .Replace("-", string.Empty)
                        .ToUpperInvariant();
                }
            }
            catch (Exception)
            {
                hashHex = string.Empty;
            }
            finally
            {
                ClearSensitiveBytes(macIdBytes);
                ClearSensitiveBytes(combinedInput);
                ClearSensitiveBytes(md5HashBytes);
            }

            return hashHex;
        }

        /// <summary>
        /// Visits every byte even after a difference, so the time taken does not depend on where
        /// the first mismatch is. Arrays of different lengths return false at once.
        /// </summary>
        private static bool AreCredentialBytesEqual(byte[] left, byte[] right)
        {
            bool isEqual = false;

            if (left != null && right != null && left.Length == right.Length)
            {
                int differenceBits = 0;
                for (int index = 0; index < left.Length; index++)
                {
                    differenceBits |= left[index] ^ right[index];
                }

                isEqual = differenceBits == 0;
            }

            return isEqual;
        }

        /// <summary>
        /// Null and empty arrays are skipped.
        /// </summary>
        private static void ClearSensitiveBytes(byte[] sensitiveBytes)
        {
            if (sensitiveBytes == null || sensitiveBytes.Length == 0)
            {
                return;
            }

            Array.Clear(sensitiveBytes, 0, sensitiveBytes.Length);
        }
    }
}
