using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using SoMoveFlexNetWrapper.Models.Packaging;

namespace SoMoveFlexNetWrapper.Services.Packaging
{
    /// <summary>
    /// Rebuilds a package in memory from a validated snapshot zip and a ConfigPayload.
    /// </summary>
    public sealed class PackageRepackager
    {
        /// <summary>
        /// Never throws. The result keeps the failure shape (null PackageBytes, empty ResponseType)
        /// unless all checks pass and non-empty package bytes are produced.
        /// </summary>
        public ResourcePackageResult Repackage(RepackageRequest request)
        {
            ResourcePackageResult result = CreateFailureResult();

            try
            {
                if (ValidateRequest(request, result) &&
                    EnsureSnapshotIntegrity(request, result))
                {
                    byte[] packageBytes = ProcessZipStream(request);

                    if (packageBytes?.Length > 0)
                    {
                        result = BuildSuccessResult(request, packageBytes);

                        // Optional cleanup of the old snapshot.
                        if (request.CleanupValidatedSnapshot)
                        {
                            // Deletion happens only after the new bytes exist, so a failed
                            // repackage keeps the snapshot for a retry. A failed delete is
                            // ignored.
                            TryDeleteFile(request.ValidatedPackage.SnapshotZipFilePath);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Silent failure - result already indicates failure
            }

            return result;
        }

        private static ResourcePackageResult CreateFailureResult()
        {
            return new ResourcePackageResult
            {
                PackageBytes = null,
                DeviceRootFolderPath = string.Empty,
                ResponseType = string.Empty,
                CorrelationId = string.Empty,
                StatusMessages = new List<string>(),
                GrantedFeatures = new List<string>()
            };
        }

        /// <summary>
        /// Every field is required: a snapshot path that exists on disk, its expected SHA-256 and a
        /// payload.
        /// </summary>
        private static bool ValidateRequest(RepackageRequest request, ResourcePackageResult result)
        {
            bool isValid = true;

            if (request == null)
            {
                isValid = false;
            }
            else if (request.ValidatedPackage == null)
            {
                isValid = false;
            }
            else if (string.IsNullOrWhiteSpace(request.ValidatedPackage.SnapshotZipFilePath))
            {
                isValid = false;
            }
            else if (!File.Exists(request.ValidatedPackage.SnapshotZipFilePath))
            {
                isValid = false;
            }
            else if (string.IsNullOrWhiteSpace(request.ValidatedPackage.SnapshotZipSha256))
            {
                isValid = false;
            }
            else if (request.ConfigPayload == null)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Rehashes the snapshot just before it is opened, so a file changed after validation is
        /// refused.
        /// </summary>
        private static bool EnsureSnapshotIntegrity(RepackageRequest request, ResourcePackageResult result)
        {
            bool isValid = false;

            string computedSha256 = ComputeFileSha256(request.ValidatedPackage.SnapshotZipFilePath);
            // The comparison ignores case because ComputeFileSha256 yields 64 uppercase hex
            // characters, while the stored hash may be lowercase.
            if (string.Equals(computedSha256, request.ValidatedPackage.SnapshotZipSha256, StringComparison.OrdinalIgnoreCase))
            {
                isValid = true;
            }

            return isValid;
        }

        private static ResourcePackageResult BuildSuccessResult(RepackageRequest request, byte[] packageBytes)
        {
            return new ResourcePackageResult
            {
                PackageBytes = packageBytes,
                DeviceRootFolderPath = string.Empty,
                ResponseType = "Success",
                CorrelationId = string.Empty,
                StatusMessages = new List<string>
                {
                    "Package repackaged successfully (stream-based processing)",
                    $"Package bytes generated in memory",
                    $"Validated snapshot SHA-256: {request.ValidatedPackage.SnapshotZipSha256}",
                    "No temporary disk extraction performed"
                },
                GrantedFeatures = new List<string>()
            };
        }

        private static byte[] ProcessZipStream(RepackageRequest request)
        {
            byte[] result = Array.Empty<byte>();

            using (FileStream snapshotStream = File.OpenRead(request.ValidatedPackage.SnapshotZipFilePath))
            using (ZipArchive snapshotZip = new ZipArchive(snapshotStream, ZipArchiveMode.Read))
            {
                // Look for the nested payload zip (case insensitive)
                ZipArchiveEntry payloadZipEntry = StreamBasedZipHelper.FindEntryCaseInsensitive(
                    snapshotZip, "TeSys_Interface.zip");

                // Look for signed.bin at the root
                ZipArchiveEntry signedBinEntry = StreamBasedZipHelper.FindEntryCaseInsensitive(
                    snapshotZip, "signed.bin");

                // The nested layout requires both entries. If either is missing, the whole
                // snapshot is treated as the legacy layout.
                if (payloadZipEntry != null && signedBinEntry != null)
                {
                    // Nested structure
                    result = ProcessNestedStructure(request, payloadZipEntry);
                }
                else
                {
                    // Legacy structure
                    result = ProcessLegacyStructure(request, snapshotZip);
                }
            }

            return result;
        }

        private static byte[] ProcessNestedStructure(RepackageRequest request, ZipArchiveEntry payloadZipEntry)
        {
            byte[] result = Array.Empty<byte>();

            // An empty config means no package bytes, which Repackage reports as failure.
            byte[] configBytes = GetConfigBytes(request.ConfigPayload);
            if (configBytes.Length > 0)
            {
                result = StreamBasedZipHelper.ProcessNestedPayloadZip(
                    payloadZipEntry,
                    request.ConfigPayload.TargetConfigPath,
                    configBytes);
            }

            return result;
        }

        private static byte[] ProcessLegacyStructure(RepackageRequest request, ZipArchive snapshotZip)
        {
            byte[] result = Array.Empty<byte>();

            byte[] configBytes = GetConfigBytes(request.ConfigPayload);
            if (configBytes.Length > 0)
            {
                byte[] hashedCredentialBytes = request.ConfigPayload.HashedCredentialBytes;
                string credentialFilePath = request.ConfigPayload.CredentialFilePath;

                result = StreamBasedZipHelper.ProcessLegacyZip(
                    snapshotZip,
                    request.ConfigPayload.TargetConfigPath,
                    configBytes,
                    hashedCredentialBytes,
                    credentialFilePath);
            }

            return result;
        }

        /// <summary>
        /// Raw hashed bytes take precedence and are used as they are (UTF-16LE from
        /// ConfigPayloadBuilder). Only without them is ConfigContent encoded, and then as UTF-8, so
        /// the two sources give different bytes for the same text.
        /// </summary>
        private static byte[] GetConfigBytes(ConfigPayload payload)
        {
            byte[] configBytes = Array.Empty<byte>();

            if (payload.HashedCredentialBytes != null && payload.HashedCredentialBytes.Length > 0)
            {
                configBytes = payload.HashedCredentialBytes;
            }
            else if (!string.IsNullOrEmpty(payload.ConfigContent))
            {
                configBytes = Encoding.UTF8.GetBytes(payload.ConfigContent);
            }

            return configBytes;
        }

        private static void TryDeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
                // Silent failure - not critical if the delete fails
            }
        }

        private static string ComputeFileSha256(string filePath)
        {
            string result = string.Empty;
            using (FileStream stream = File.OpenRead(filePath))
            using (SHA256 sha256 = SHA256.Create())
            {
                // Uppercase hex with the dashes removed: 32 hash bytes give 64 characters.
                result = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
            }
            return result;
        }
    }
}
