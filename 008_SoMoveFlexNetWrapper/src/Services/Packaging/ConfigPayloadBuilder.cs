using System;
using System.Text;
using System.Threading.Tasks;
using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Models.Packaging;
using System.Collections.Generic;

namespace SoMoveFlexNetWrapper.Services.Packaging
{
    /// <summary>
    /// Builds CONFIG-side payload content from a Device ID.
    /// This class owns hashing and CONFIG credential generation only.
    /// Zip editing is handled separately by PackageRepackager.
    /// </summary>
    public sealed class ConfigPayloadBuilder
    {
        /// <summary>
        /// Must stay the same encoding MacIdHasher uses to produce the bytes. Otherwise
        /// ConfigContent would not decode back to the hex text.
        /// </summary>
        private const string CredentialFileEncodingName = "utf-16le";
        private readonly MacIdHasher hasher;

        /// <summary>
        /// A null provider, or a MacIdHasher constructor that throws, leaves hasher null instead of
        /// throwing. BuildAsync then reports that credential generation is unavailable.
        /// </summary>
        public ConfigPayloadBuilder(IPrivateKeyProvider keyProvider)
        {
            try
            {
                if (keyProvider == null)
                {
                    hasher = null;
                    return;
                }

                hasher = new MacIdHasher(keyProvider);
            }
            catch (Exception)
            {
                hasher = null;
            }
        }

        /// <summary>
        /// Never throws: every failure becomes a diagnostic message, so callers must check
        /// HashedCredentialBytes for a non-empty value to tell success. A null request returns
        /// before IncludeHashedCredentials is read.
        /// </summary>
        public async Task<ConfigPayload> BuildAsync(ConfigPayloadRequest request)
        {
            ConfigPayload payload = CreateEmptyPayload();

            try
            {
                string normalizedDeviceId = ValidateAndNormalizeRequest(request, payload);
                if (string.IsNullOrWhiteSpace(normalizedDeviceId))
                {
                    return payload;
                }

                payload.DiagnosticMessages.Add("Using the validated Device ID for credential generation.");

                if (request.IncludeHashedCredentials)
                {
                    if (hasher != null)
                    {
                        await BuildHashedCredentialPayloadAsync(normalizedDeviceId, payload).ConfigureAwait(false);
                    }
                    else
                    {
                        payload.DiagnosticMessages.Add("Credential generation is unavailable.");
                    }
                }
                else
                {
                    payload.DiagnosticMessages.Add("Hashed credential generation was skipped by request option.");
                }
            }
            catch (Exception)
            {
                payload.DiagnosticMessages.Add("An error occurred while building the CONFIG payload.");
            }

            return payload;
        }

        private static ConfigPayload CreateEmptyPayload()
        {
            return new ConfigPayload
            {
                DiagnosticMessages = new List<string>(),
                HashedCredentialBytes = Array.Empty<byte>(),
                ConfigContent = string.Empty,
                CredentialFilePath = null
            };
        }

        private static string ValidateAndNormalizeRequest(ConfigPayloadRequest request, ConfigPayload payload)
        {
            string normalizedDeviceId = string.Empty;

            if (request == null)
            {
                payload.DiagnosticMessages.Add("CONFIG payload request cannot be null.");
                return normalizedDeviceId;
            }

            if (string.IsNullOrWhiteSpace(request.DeviceId))
            {
                payload.DiagnosticMessages.Add("DeviceId is required.");
                return normalizedDeviceId;
            }

            // The trimmed value is what gets hashed. Surrounding whitespace does not change the
            // credential, but letter case does, since the prefix check ignores case.
            string deviceIdCandidate = request.DeviceId.Trim();
            if (!HasSupportedDevicePrefix(deviceIdCandidate))
            {
                payload.DiagnosticMessages.Add("DeviceId must include the Tesys_ prefix.");
                return normalizedDeviceId;
            }

            normalizedDeviceId = deviceIdCandidate;
            return normalizedDeviceId;
        }

        private static bool HasSupportedDevicePrefix(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return false;
            }

            // Matching ignores case, so "TESYS_01" also passes.
            return deviceId.StartsWith("Tesys_", StringComparison.OrdinalIgnoreCase) ||
                   deviceId.StartsWith("TeSys_", StringComparison.OrdinalIgnoreCase);
        }

        private async Task BuildHashedCredentialPayloadAsync(string normalizedDeviceId, ConfigPayload payload)
        {
            try
            {
                byte[] credentialBytes = await hasher.GenerateCredentialBytesAsync(normalizedDeviceId).ConfigureAwait(false);
                if (credentialBytes == null || credentialBytes.Length == 0)
                {
                    payload.DiagnosticMessages.Add("Failed to generate hashed credentials.");
                    return;
                }

                Encoding credentialEncoding = Encoding.GetEncoding(CredentialFileEncodingName);

                payload.HashedCredentialBytes = credentialBytes;
                // Example: a 32-character hex hash arrives as 64 UTF-16LE bytes and decodes back
                // to the same 32 characters.
                payload.ConfigContent = credentialEncoding.GetString(credentialBytes);
                payload.CredentialFilePath = null;
                payload.DiagnosticMessages.Add($"Generated hashed credentials ({credentialBytes.Length} bytes).");
            }
            catch (Exception)
            {
                // All outputs are reset so a failure never leaves half-filled fields next to the
                // error message.
                payload.HashedCredentialBytes = Array.Empty<byte>();
                payload.ConfigContent = string.Empty;
                payload.CredentialFilePath = null;
                payload.DiagnosticMessages.Add("An error occurred while generating hashed credentials.");
            }
        }
    }
}
