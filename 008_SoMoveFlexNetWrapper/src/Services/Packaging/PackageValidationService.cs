using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SoMoveFlexNetWrapper.Contracts.Packaging;
using SoMoveFlexNetWrapper.Contracts.Security;
using SoMoveFlexNetWrapper.Models.Packaging;
using SoMoveFlexNetWrapper.Models.Security;

namespace SoMoveFlexNetWrapper.Services.Packaging
{
    /// <summary>
    /// Validates Zallanex XML ZIP package files.
    /// </summary>
    public sealed class PackageValidationService : IPackageValidator
    {
        /// <summary>
        /// The required configuration entry is matched at either of these two full paths, with or
        /// without the root folder, ignoring case, and nowhere else.
        /// </summary>
        private const string TeraConfigPath = "TERA_Interface/PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG";
        private const string TeraConfigPathWithoutRoot = "PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG";
        private const string PackageShapeOuterSigned = "OuterSignedPackage";
        private const string PackageShapeDirectPayload = "DirectPayloadZip";
        private const string PackageShapeInvalidOuter = "InvalidOuterPackage";
        /// <summary>
        /// When null, no signature check runs and SignatureStatus is recorded as "NotConfigured".
        /// </summary>
        private readonly ICmsPackageSignatureValidator? cmsValidator;

        public PackageValidationService(ICmsPackageSignatureValidator? cmsValidator = null)
        {
            this.cmsValidator = cmsValidator;
        }

        /// <summary>
        /// Validates a supplied ZIP package and returns validation outcome.
        /// </summary>
        public async Task<ValidationResult> ValidateAsync(
            PackageValidationRequest request,
            CancellationToken cancellationToken = default)
        {
            // The result starts valid. Every check can only set IsValid to false, never back to
            // true.
            ValidationResult result = CreateInitialValidationResult();
            string? snapshotPath = null;

            try
            {
                // Cancellation is checked only here. Once validation starts it runs to completion,
                // and the check is wrapped in the catch below like any other error.
                cancellationToken.ThrowIfCancellationRequested();

                // The && stops early, so a missing or oversized file never reaches
                // ZipFile.OpenRead.
                if (ValidateRequest(request, result) && ValidateZipStructure(request, result))
                {
                    // Order matters: ValidateCertificateChain reads the SignatureStatus written by
                    // ValidateCmsSignature, and the snapshot is made only if both left the result
                    // valid.
                    ValidateCmsSignature(request, result);
                    ValidateCertificateChain(request, result);
                    snapshotPath = CreateSnapshotArtifact(request, result);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including cancellation, I/O failures and malformed ZIP data,
                // becomes a failed result instead of propagating to the caller.
                result.IsValid = false;
                result.ErrorMessages.Add("Validation error: " + ex.Message);
            }
            finally
            {
                // Removes the temporary snapshot whenever the final result is invalid, so no copy
                // of a rejected package is left in the temp folder.
                if (!result.IsValid && !string.IsNullOrWhiteSpace(snapshotPath))
                {
                    TryCleanupFile(snapshotPath);
                }
            }

            // All work above is synchronous. This only wraps the finished result in a completed
            // task.
            return await Task.FromResult(result);
        }

        private static ValidationResult CreateInitialValidationResult()
        {
            return new ValidationResult
            {
                IsValid = true,
                ErrorMessages = new List<string>(),
                Details = new Dictionary<string, string>()
            };
        }

        private static bool ValidateRequest(PackageValidationRequest? request, ValidationResult result)
        {
            bool isValid = true;

            if (request == null)
            {
                isValid = false;
                result.IsValid = false;
                result.ErrorMessages.Add("Package validation request cannot be null.");
            }
            else if (string.IsNullOrWhiteSpace(request.ZipFilePath))
            {
                isValid = false;
                result.IsValid = false;
                result.ErrorMessages.Add("ZIP file path is required.");
            }
            else if (!File.Exists(request.ZipFilePath))
            {
                isValid = false;
                result.IsValid = false;
                result.ErrorMessages.Add("ZIP file not found: " + request.ZipFilePath);
            }
            else
            {
                // Hashed before any ZIP parsing, so it can be compared with
                // SourceSha256AfterValidation taken when the snapshot is made.
                AddSourceFileDetails(request, result);

                if (!ValidateZipFileSize(request, result))
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        private static void AddSourceFileDetails(PackageValidationRequest request, ValidationResult result)
        {
            string sourceSha256 = ComputeFileSha256(request.ZipFilePath);
            result.Details["SourceSha256BeforeValidation"] = sourceSha256;

            // Collect file size
            var fileInfo = new FileInfo(request.ZipFilePath);
            result.Details["FileSize"] = fileInfo.Length.ToString();
        }

        private static bool ValidateZipFileSize(PackageValidationRequest request, ValidationResult result)
        {
            bool isValid = true;

            FileInfo fileInfo = new FileInfo(request.ZipFilePath);

            // A file exactly at the limit passes. With a limit of 1,048,576, a 1,048,576-byte file
            // is accepted and a 1,048,577-byte file is rejected.
            if (fileInfo.Length > request.MaxZipSizeBytes)
            {
                isValid = false;
                result.IsValid = false;
                result.ErrorMessages.Add("ZIP file exceeds maximum size.");
            }

            return isValid;
        }

        private static bool ValidateZipStructure(PackageValidationRequest request, ValidationResult result)
        {
            bool isValid = true;

            using (System.IO.Compression.ZipArchive sourceArchive = System.IO.Compression.ZipFile.OpenRead(request.ZipFilePath))
            {
                // The entry count comes from the central directory and is checked before any entry
                // is opened.
                if (sourceArchive.Entries.Count > request.MaxZipEntries)
                {
                    isValid = false;
                    result.IsValid = false;
                    result.ErrorMessages.Add("ZIP contains too many entries.");
                }
                else
                {
                    isValid = ValidateSelectedPackageShape(sourceArchive, request, result);
                }
            }

            return isValid;
        }

        private static bool ValidateSelectedPackageShape(
            System.IO.Compression.ZipArchive sourceArchive,
            PackageValidationRequest request,
            ValidationResult result)
        {
            bool isValid = true;

            // Package Structure Strictness - detect and strictly validate Outer vs Direct Payload architecture
            var payloadZipEntry = StreamBasedZipHelper.FindEntryCaseInsensitive(sourceArchive, "TeSys_Interface.zip");
            var signatureEntry = StreamBasedZipHelper.FindEntryCaseInsensitive(sourceArchive, "signed.bin");

            bool hasOuterPayload = payloadZipEntry != null;
            bool hasSignature = signatureEntry != null;

            if (hasOuterPayload || hasSignature)
            {
                // The null test repeats hasOuterPayload for nullable flow analysis.
                if (hasOuterPayload && hasSignature && payloadZipEntry != null)
                {
                    result.Details["PackageShape"] = PackageShapeOuterSigned;
                    result.Details["PayloadZipEntry"] = payloadZipEntry.FullName;
                    result.Details["SignatureEntry"] = signatureEntry!.FullName;

                    isValid = ValidateOuterSignedPackage(sourceArchive, payloadZipEntry, request, result);
                }
                else
                {
                    isValid = false;
                    result.IsValid = false;
                    result.Details["PackageShape"] = PackageShapeInvalidOuter;
                    result.ErrorMessages.Add("Signed package structure is incomplete. Expected both TeSys_Interface.zip and signed.bin.");
                }
            }
            else
            {
                result.Details["PackageShape"] = PackageShapeDirectPayload;
                // An empty prefix gives the scope "Payload" and records ConfigEntryPath without a
                // nested-archive marker.
                isValid = ValidatePayloadArchiveStructure(sourceArchive, request, result, detailsPrefix: string.Empty);
            }

            return isValid;
        }

        private static bool ValidateOuterSignedPackage(
            System.IO.Compression.ZipArchive outerArchive,
            System.IO.Compression.ZipArchiveEntry payloadZipEntry,
            PackageValidationRequest request,
            ValidationResult result)
        {
            bool isValid = true;

            // The outer entries are size-checked before the inner ZIP is read into memory, so that
            // buffer is bounded by MaxEntryUncompressedBytes.
            if (!ValidateZipBombSafeguards(outerArchive, request, result, "Outer"))
            {
                isValid = false;
            }
            else
            {
                byte[] payloadZipBytes = StreamBasedZipHelper.ReadEntryBytes(payloadZipEntry);

                // ReadEntryBytes returns an empty array on any read error, so this branch covers
                // both an empty entry and an unreadable one.
                if (payloadZipBytes.Length > 0)
                {
                    result.Details["PayloadZipSize"] = payloadZipBytes.Length.ToString();

                    using (var payloadStream = new MemoryStream(payloadZipBytes))
                    using (var payloadArchive = new System.IO.Compression.ZipArchive(payloadStream, System.IO.Compression.ZipArchiveMode.Read, leaveOpen: false))
                    {
                        // The "!" prefix marks a path inside the nested archive, e.g.
                        // "TeSys_Interface.zip!TERA_Interface/PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG".
                        isValid = ValidatePayloadArchiveStructure(
                            payloadArchive,
                            request,
                            result,
                            detailsPrefix: payloadZipEntry.FullName + "!");
                    }
                }
                else
                {
                    isValid = false;
                    result.IsValid = false;
                    result.ErrorMessages.Add("Payload ZIP entry is empty: " + payloadZipEntry.FullName);
                }
            }

            return isValid;
        }

        private static bool ValidatePayloadArchiveStructure(
            System.IO.Compression.ZipArchive payloadArchive,
            PackageValidationRequest request,
            ValidationResult result,
            string detailsPrefix)
        {
            bool isValid = true;

            // The entry-count limit applies to each archive on its own, not to outer and inner
            // combined.
            if (payloadArchive.Entries.Count > request.MaxZipEntries)
            {
                isValid = false;
                result.IsValid = false;
                result.ErrorMessages.Add("Payload ZIP contains too many entries.");
            }
            else
            {
                // The scope name becomes part of the Details keys, e.g.
                // "OuterTotalUncompressedBytes" or "NestedPayloadTotalUncompressedBytes".
                isValid = ValidateZipBombSafeguards(payloadArchive, request, result, string.IsNullOrWhiteSpace(detailsPrefix) ? "Payload" : "NestedPayload");

                if (isValid)
                {
                    isValid = ValidateRequiredConfigEntry(payloadArchive, result, detailsPrefix);
                }
            }

            return isValid;
        }

        private static bool ValidateZipBombSafeguards(
            System.IO.Compression.ZipArchive zipArchive,
            PackageValidationRequest request,
            ValidationResult result,
            string scope)
        {
            bool isValid = true;
            // Sums the declared uncompressed sizes. No entry is decompressed here.
            long totalUncompressedBytes = 0;

            foreach (System.IO.Compression.ZipArchiveEntry entry in zipArchive.Entries)
            {
                // Stops at the first failing entry, so at most one error per archive is reported.
                if (!isValid)
                {
                    break;
                }

                if (HasSuspiciousZipPath(entry))
                {
                    isValid = false;
                    result.IsValid = false;
                    result.ErrorMessages.Add("Suspicious path in " + scope + " ZIP: " + entry.FullName);
                    continue;
                }

                if (entry.Length > request.MaxEntryUncompressedBytes)
                {
                    isValid = false;
                    result.IsValid = false;
                    result.ErrorMessages.Add(scope + " ZIP entry too large: " + entry.FullName);
                    continue;
                }

                // A long sum, checked after each entry. With a 100 MB total limit, entries of 60
                // MB and 50 MB fail on the second entry (110 MB).
                totalUncompressedBytes += entry.Length;

                if (totalUncompressedBytes > request.MaxTotalUncompressedBytes)
                {
                    isValid = false;
                    result.IsValid = false;
                    result.ErrorMessages.Add(scope + " ZIP expands beyond allowed uncompressed limit.");
                    break;
                }
            }

            if (isValid)
            {
                result.Details[scope + "TotalUncompressedBytes"] = totalUncompressedBytes.ToString();

                // The first scope to pass sets the unscoped total. For a signed package that is
                // the outer archive, not the nested payload.
                if (!result.Details.ContainsKey("TotalUncompressedBytes"))
                {
                    result.Details["TotalUncompressedBytes"] = totalUncompressedBytes.ToString();
                }
            }

            return isValid;
        }

        private static bool HasSuspiciousZipPath(System.IO.Compression.ZipArchiveEntry entry)
        {
            bool hasSuspiciousPath = false;

            // Any name containing "..", even "v1..2.xml", is rejected, as is any name starting
            // with "/".
            if (entry.FullName.Contains(".."))
            {
                hasSuspiciousPath = true;
            }
            else if (entry.FullName.StartsWith("/", StringComparison.Ordinal))
            {
                hasSuspiciousPath = true;
            }

            return hasSuspiciousPath;
        }

        private static bool ValidateRequiredConfigEntry(
            System.IO.Compression.ZipArchive payloadArchive,
            ValidationResult result,
            string detailsPrefix)
        {
            bool isValid = false;

            // Only an exact full-name match at one of the two fixed paths counts. A CONFIG file in
            // another folder does not.
            var entry = StreamBasedZipHelper.FindEntryCaseInsensitive(
                payloadArchive,
                TeraConfigPath,
                TeraConfigPathWithoutRoot);

            if (entry != null)
            {
                isValid = true;
                result.Details["ConfigEntryPath"] = detailsPrefix + entry.FullName;
            }
            else
            {
                result.IsValid = false;
                result.ErrorMessages.Add("CONFIG entry was not found in the payload ZIP package.");
            }

            return isValid;
        }

        private void ValidateCmsSignature(PackageValidationRequest request, ValidationResult result)
        {
            if (cmsValidator != null)
            {
                // Outer Authentication: Validate transport envelope
                CmsSignatureValidationResult cmsResult = cmsValidator.ValidatePackage(request.ZipFilePath);

                if (!cmsResult.IsValid)
                {
                    result.IsValid = false;
                    result.ErrorMessages.Add("CMS Signature validation failed: " + cmsResult.ErrorMessage);
                    result.Details["SignatureStatus"] = "Invalid";
                }
                else
                {
                    result.Details["SignatureStatus"] = "Valid";
                    result.Details["SignerCertificate"] = cmsResult.SignerCertificateSubject ?? "Unknown";
                }
            }
            else
            {
                // If no CMS validator configured, mark signature validation as not evaluated
                result.Details["SignatureStatus"] = "NotConfigured";
            }
        }

        private static void ValidateCertificateChain(PackageValidationRequest request, ValidationResult result)
        {
            // In the call order shown, ValidateCmsSignature always sets SignatureStatus first, so
            // "NotEvaluated" applies only to other callers.
            if (!result.Details.ContainsKey("SignatureStatus"))
            {
                result.Details["CertificateChainStatus"] = "NotEvaluated";
                return;
            }

            // This performs no chain check of its own. It mirrors the signature outcome.
            if (result.Details["SignatureStatus"] == "Valid")
            {
                result.Details["CertificateChainStatus"] = "ValidatedByCmsSignatureValidator";
            }
            else if (result.Details["SignatureStatus"] == "Invalid")
            {
                result.Details["CertificateChainStatus"] = "Invalid";
            }
            else
            {
                result.Details["CertificateChainStatus"] = "NotConfigured";
            }
        }

        private static string? CreateSnapshotArtifact(PackageValidationRequest request, ValidationResult result)
        {
            string? snapshotPath = null;

            // A failed signature check has already cleared IsValid, so no snapshot is made for an
            // unsigned or mis-signed package.
            if (result.IsValid)
            {
                // A second hash of the source lets callers see whether the file changed during
                // validation. The two hashes are not compared here.
                string sourceSha256AfterValidation = ComputeFileSha256(request.ZipFilePath);
                result.Details["SourceSha256AfterValidation"] = sourceSha256AfterValidation;

                snapshotPath = Path.Combine(
                    Path.GetTempPath(),
                    "validated_tera_" + Guid.NewGuid().ToString("N") + ".zip");

                // A unique temp name gives callers a copy that later edits to the source cannot
                // affect. The overwrite flag matters only on a GUID collision.
                File.Copy(request.ZipFilePath, snapshotPath, overwrite: true);

                string snapshotSha256 = ComputeFileSha256(snapshotPath);
                result.Details["ValidatedSnapshotSha256"] = snapshotSha256;
                result.Details["ValidatedSnapshotPath"] = snapshotPath;

                result.ValidatedArtifact = new ValidatedPackageArtifact
                {
                    SourceZipFilePath = request.ZipFilePath,
                    SnapshotZipFilePath = snapshotPath,
                    SnapshotZipSha256 = snapshotSha256,
                    ValidatedAtUtc = DateTime.UtcNow,
                    ValidationDetails = new Dictionary<string, string>(result.Details)
                };
            }

            return snapshotPath;
        }

        private static void TryCleanupFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
                // Cleanup is intentionally best-effort; validation result must still be returned.
            }
        }

        private static string ComputeFileSha256(string filePath)
        {
            string hash = string.Empty;

            using (FileStream stream = File.OpenRead(filePath))
            using (SHA256 sha = SHA256.Create())
            {
                // Gives 64 uppercase hex characters, with the dashes that BitConverter inserts
                // removed.
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }

            return hash;
        }
    }
}
