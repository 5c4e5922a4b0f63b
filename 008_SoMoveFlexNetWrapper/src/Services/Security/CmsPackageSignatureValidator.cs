/*
 * Checks that a configuration package carries a valid detached CMS signature and turns every
 * outcome into a result object rather than an exception. ValidatePackage resolves the path to one
 * of three layouts: an outer ZIP holding TeSys_Interface.zip and signed.bin, a payload ZIP with
 * signed.bin beside it, or a directory holding both files. The payload and signature bytes are
 * loaded into a PackageSignatureContent under fixed size limits. Those bytes are decoded with
 * SignedCms and checked against certificates from the injected provider. Trust is then settled
 * either by an optional chain validator or by matching the signer's thumbprint.
 */
using SoMoveFlexNetWrapper.Common;
using SoMoveFlexNetWrapper.Contracts.Security;
using SoMoveFlexNetWrapper.Models.Security;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Validates detached CMS signatures of configuration packages provided as ZIP files or directories.
    /// </summary>
    public sealed class CmsPackageSignatureValidator : ICmsPackageSignatureValidator
    {
        /// <summary>
        /// Upper bound on the outer ZIP's entry count, checked before any entry is inspected.
        /// </summary>
        private const int MaxOuterZipEntries = 10000;
        /// <summary>
        /// Cap on the summed declared uncompressed sizes of all outer entries, 524288000 bytes (500
        /// MiB).
        /// </summary>
        private const long MaxOuterTotalUncompressedBytes = 524288000L;
        /// <summary>
        /// Cap on the payload ZIP, 200 MiB, applied both to a ZIP entry's length and to a payload
        /// file's length on disk.
        /// </summary>
        private const long MaxPayloadZipBytes = 209715200L;
        /// <summary>
        /// Cap on the signature, 10 MiB, applied to the signed.bin entry or file.
        /// </summary>
        private const long MaxSignatureBytes = 10485760L;
        /// <summary>
        /// LooksLikePayloadZip accepts a ZIP containing an entry with this exact full name or the
        /// next one, ignoring case.
        /// </summary>
        private const string TeraConfigPath = "TERA_Interface/PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG";
        /// <summary>
        /// Same config path without its leading root folder, so a payload zipped from inside that
        /// folder is still recognised.
        /// </summary>
        private const string TeraConfigPathWithoutRoot = "PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG";
        /// <summary>
        /// Name of the payload, matched as a root-level entry in the outer ZIP or as a file inside
        /// a package directory.
        /// </summary>
        private const string PayloadEntryName = "TeSys_Interface.zip";
        /// <summary>
        /// Detached signature file name, looked up in the outer ZIP, in a package directory, or
        /// beside a direct payload ZIP.
        /// </summary>
        private const string SignatureFileName = "signed.bin";

        /// <summary>
        /// May stay null; ValidateLoadedPackageContent then fails with "Certificate provider is not
        /// configured." instead of throwing.
        /// </summary>
        private readonly ICertificateProvider certificateProvider;
        private readonly ILogger logger;
        /// <summary>
        /// Never null after construction, because a missing policy is replaced by the offline
        /// default.
        /// </summary>
        private readonly CmsChainValidationPolicy chainPolicy;
        /// <summary>
        /// True only when the caller passed a policy, so the stored default policy alone never
        /// switches chain validation on.
        /// </summary>
        private readonly bool enableChainValidation;

        /// <summary>
        /// Initializes a new instance of <see cref="CmsPackageSignatureValidator"/>.
        /// </summary>
        /// <param name="certificateProvider">Provider of trusted certificates.</param>
        /// <param name="logger">Optional logger.</param>
        /// <param name="chainPolicy">Optional chain validation policy; chain validation is enabled only when supplied.</param>
        public CmsPackageSignatureValidator(ICertificateProvider certificateProvider, ILogger logger = null, CmsChainValidationPolicy chainPolicy = null)
        {
            // If anything here throws, the catch leaves a validator with no provider and chain
            // validation off, so every later call fails cleanly.
            try
            {
                if (certificateProvider != null)
                {
                    this.certificateProvider = certificateProvider;
                }
                else
                {
                    this.certificateProvider = null;
                }

                this.logger = logger;
                // The default keeps chainPolicy non-null for logging and ToString, but
                // enableChainValidation is derived from the parameter, not the field.
                this.chainPolicy = chainPolicy ?? CmsChainValidationPolicy.OfflineDeterministic();
                enableChainValidation = chainPolicy != null;
            }
            catch (Exception)
            {
                this.certificateProvider = null;
                this.logger = logger;
                this.chainPolicy = CmsChainValidationPolicy.OfflineDeterministic();
                enableChainValidation = false;
            }
        }

        /// <summary>
        /// Validates the CMS signature of the package at the given path.
        /// </summary>
        /// <param name="packagePath">Path to a package ZIP file or package directory.</param>
        /// <returns>The validation result.</returns>
        public CmsSignatureValidationResult ValidatePackage(string packagePath)
        {
            // Placeholder result; every branch below overwrites it.
            CmsSignatureValidationResult result = CmsSignatureValidationResult.Failure("CMS signature validation was not completed.");

            try
            {
                // Null, empty or whitespace-only paths are rejected before any file system access.
                if (!string.IsNullOrWhiteSpace(packagePath))
                {
                    PackageSignatureContent packageContent = LoadPackageSignatureContent(packagePath);
                    // Loader failures such as a missing file, an oversized entry or an unknown
                    // layout arrive here as data with a message, not as exceptions.
                    if (packageContent.IsSuccessful)
                    {
                        result = ValidateLoadedPackageContent(packageContent);
                    }
                    else
                    {
                        result = CmsSignatureValidationResult.Failure(packageContent.ErrorMessage);
                    }
                }
                else
                {
                    result = CmsSignatureValidationResult.Failure("Package path is empty.");
                }
            }
            catch (CryptographicException ex)
            {
                string errorMessage = "CMS signature verification failed: " + ex.Message;
                logger?.LogWarning(ex, "CMS verification failed");
                result = CmsSignatureValidationResult.Failure(errorMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = "Unexpected error during CMS verification: " + ex.Message;
                logger?.LogError(ex, "Unexpected error during CMS verification");
                result = CmsSignatureValidationResult.Failure(errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Loads payload and signature from either a ZIP file or a directory.
        /// </summary>
        private PackageSignatureContent LoadPackageSignatureContent(string packagePath)
        {
            PackageSignatureContent content = new PackageSignatureContent();

            // The ZIP branch needs an existing file with a .zip extension in any case; a directory
            // named "pkg.zip" fails File.Exists and is handled by the directory branch.
            if (File.Exists(packagePath) && Path.GetExtension(packagePath).Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                logger?.LogDebug("Package path is a ZIP file: {PackagePath}", packagePath);
                content = LoadFromZipFile(packagePath);
            }
            else if (Directory.Exists(packagePath))
            {
                logger?.LogDebug("Package path is a directory: {PackagePath}", packagePath);
                content = LoadFromDirectory(packagePath);
            }
            else
            {
                content.IsSuccessful = false;
                content.ErrorMessage = "Package path not found. Expected ZIP file or directory: " + packagePath;
            }

            return content;
        }

        /// <summary>
        /// Loads payload and signature from an outer package ZIP or from a direct payload ZIP with a sidecar signature.
        /// </summary>
        private PackageSignatureContent LoadFromZipFile(string packagePath)
        {
            PackageSignatureContent content = new PackageSignatureContent();

            // The outer archive stays open through the whole layout decision, because both
            // branches read from it.
            using (ZipArchive outerZip = ZipFile.OpenRead(packagePath))
            {
                // Limits are checked first; on failure, content already carries the error set by
                // ValidateOuterZipLimits.
                if (ValidateOuterZipLimits(outerZip, content))
                {
                    // Entries are matched by full name, so only root-level TeSys_Interface.zip and
                    // signed.bin count; copies inside subfolders are ignored.
                    ZipArchiveEntry payloadEntry = FindEntryCaseInsensitive(outerZip, PayloadEntryName);
                    ZipArchiveEntry signatureEntry = FindEntryCaseInsensitive(outerZip, SignatureFileName);

                    if (payloadEntry != null && signatureEntry != null)
                    {
                        content = LoadFromOuterPackageEntries(payloadEntry, signatureEntry);
                    }
                    else
                    {
                        // If either entry is missing, the archive itself is tried as the payload
                        // with a sidecar signature.
                        content = LoadFromDirectPayloadZip(packagePath, outerZip);
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Checks entry count, entry paths and total uncompressed size of the outer ZIP.
        /// </summary>
        private static bool ValidateOuterZipLimits(ZipArchive outerZip, PackageSignatureContent result)
        {
            bool isValid = true;
            long totalUncompressedBytes = 0L;

            // Checked up front so a huge central directory is rejected without scanning names or
            // sizes.
            if (outerZip.Entries.Count > MaxOuterZipEntries)
            {
                isValid = false;
                result.IsSuccessful = false;
                result.ErrorMessage = string.Format("Outer ZIP contains too many entries ({0} > {1}).", outerZip.Entries.Count, MaxOuterZipEntries);
            }
            else
            {
                foreach (ZipArchiveEntry entry in outerZip.Entries)
                {
                    if (isValid)
                    {
                        if (!IsSafeEntryName(entry.FullName))
                        {
                            isValid = false;
                            result.IsSuccessful = false;
                            result.ErrorMessage = "Suspicious ZIP entry path: " + entry.FullName;
                        }
                        else
                        {
                            // entry.Length is the uncompressed size declared in the archive. For
                            // example, entries of 314572800 and 262144000 bytes sum to 576716800,
                            // which exceeds 524288000 and fails on the second entry.
                            totalUncompressedBytes += entry.Length;
                            if (totalUncompressedBytes > MaxOuterTotalUncompressedBytes)
                            {
                                isValid = false;
                                result.IsSuccessful = false;
                                result.ErrorMessage = string.Format("Outer ZIP expands beyond allowed limit ({0} > {1} bytes).", totalUncompressedBytes, MaxOuterTotalUncompressedBytes);
                            }
                        }
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Reads payload and signature entries from an outer package ZIP.
        /// </summary>
        private static PackageSignatureContent LoadFromOuterPackageEntries(ZipArchiveEntry payloadEntry, ZipArchiveEntry signatureEntry)
        {
            PackageSignatureContent content = new PackageSignatureContent { PackageFormat = "OuterPackage" };

            bool isPayloadValid;
            string payloadError;
            byte[] payloadBytes = ReadEntryBytesWithLimit(payloadEntry, MaxPayloadZipBytes, "TeSys payload ZIP", out isPayloadValid, out payloadError);

            bool isSignatureValid;
            string signatureError;
            byte[] signatureBytes = ReadEntryBytesWithLimit(signatureEntry, MaxSignatureBytes, "signature", out isSignatureValid, out signatureError);

            if (isPayloadValid && isSignatureValid)
            {
                content.IsSuccessful = true;
                content.PayloadBytes = payloadBytes;
                content.SignatureBytes = signatureBytes;
            }
            else
            {
                content.IsSuccessful = false;
                content.ErrorMessage = isPayloadValid ? signatureError : payloadError;
            }

            return content;
        }

        /// <summary>
        /// Treats the ZIP itself as payload and reads the signature from a sidecar file next to it.
        /// </summary>
        private static PackageSignatureContent LoadFromDirectPayloadZip(string packagePath, ZipArchive payloadZip)
        {
            PackageSignatureContent content = new PackageSignatureContent { PackageFormat = "DirectPayloadZip" };

            // The archive counts as a payload only if it holds the expected CONFIG entry. Without
            // it, the package is reported as an unrecognised format rather than as a missing
            // signature.
            if (LooksLikePayloadZip(payloadZip))
            {
                FileInfo payloadInfo = new FileInfo(packagePath);
                // Uses the file size on disk, the compressed ZIP size, because the whole file
                // becomes the payload bytes to be verified.
                if (payloadInfo.Length <= MaxPayloadZipBytes)
                {
                    // The sidecar is expected in the same folder as the ZIP. GetDirectoryName
                    // returns null for a root path, and the empty fallback then yields a bare
                    // "signed.bin" relative to the working directory.
                    string signaturePath = Path.Combine(Path.GetDirectoryName(packagePath) ?? string.Empty, SignatureFileName);
                    // The payload is re-read from disk as raw bytes, so the signature must cover
                    // the ZIP file exactly as stored.
                    content = LoadFromPayloadAndSignatureFiles(packagePath, signaturePath, "DirectPayloadZip");
                }
                else
                {
                    content.IsSuccessful = false;
                    content.ErrorMessage = string.Format("Payload ZIP exceeds allowed size ({0} > {1} bytes).", payloadInfo.Length, MaxPayloadZipBytes);
                }
            }
            else
            {
                content.IsSuccessful = false;
                content.ErrorMessage = "Package format not recognized. Expected outer ZIP containing TeSys_Interface.zip and signed.bin, or direct payload ZIP with CONFIG structure and sidecar signed.bin.";
            }

            return content;
        }

        /// <summary>
        /// Loads payload and signature files from a package directory.
        /// </summary>
        private static PackageSignatureContent LoadFromDirectory(string packagePath)
        {
            // Only these two fixed names inside the directory are used; any other files there are
            // ignored.
            string payloadPath = Path.Combine(packagePath, PayloadEntryName);
            string signaturePath = Path.Combine(packagePath, SignatureFileName);
            return LoadFromPayloadAndSignatureFiles(payloadPath, signaturePath, "DirectoryPackage");
        }

        /// <summary>
        /// Reads payload and signature files after checking their existence and size.
        /// </summary>
        private static PackageSignatureContent LoadFromPayloadAndSignatureFiles(string payloadPath, string signaturePath, string packageFormat)
        {
            PackageSignatureContent content = new PackageSignatureContent { PackageFormat = packageFormat };

            if (!File.Exists(payloadPath))
            {
                content.IsSuccessful = false;
                content.ErrorMessage = "TERA payload not found: " + payloadPath;
            }
            else if (!File.Exists(signaturePath))
            {
                content.IsSuccessful = false;
                content.ErrorMessage = "Signature file not found: " + signaturePath + ". All packages must be signed.";
            }
            else
            {
                FileInfo payloadInfo = new FileInfo(payloadPath);
                FileInfo signatureInfo = new FileInfo(signaturePath);

                if (payloadInfo.Length > MaxPayloadZipBytes)
                {
                    content.IsSuccessful = false;
                    content.ErrorMessage = string.Format("TERA payload ZIP exceeds allowed size ({0} > {1} bytes).", payloadInfo.Length, MaxPayloadZipBytes);
                }
                else if (signatureInfo.Length > MaxSignatureBytes)
                {
                    content.IsSuccessful = false;
                    content.ErrorMessage = string.Format("Signature file exceeds allowed size ({0} > {1} bytes).", signatureInfo.Length, MaxSignatureBytes);
                }
                else
                {
                    content.PayloadBytes = File.ReadAllBytes(payloadPath);
                    content.SignatureBytes = File.ReadAllBytes(signaturePath);
                    content.IsSuccessful = true;
                }
            }

            return content;
        }

        /// <summary>
        /// Decodes the detached CMS signature and verifies it against the trusted certificates.
        /// </summary>
        private CmsSignatureValidationResult ValidateLoadedPackageContent(PackageSignatureContent packageContent)
        {
            CmsSignatureValidationResult result = CmsSignatureValidationResult.Failure("CMS signature verification did not complete.");

            logger?.LogDebug("Loaded payload bytes: {PayloadByteCount}", packageContent.PayloadBytes.Length);
            logger?.LogDebug("Loaded signature bytes: {SignatureByteCount}", packageContent.SignatureBytes.Length);

            // The second argument marks the signature as detached. The payload bytes are supplied
            // here as the signed content instead of being taken from the signature blob.
            SignedCms signedCms = new SignedCms(new ContentInfo(packageContent.PayloadBytes), true);
            logger?.LogDebug("Decoding CMS signature ({ByteCount} bytes)", packageContent.SignatureBytes.Length);
            // Decoding happens before the provider check, so a malformed signature is reported as
            // a cryptographic failure even when no provider is configured.
            signedCms.Decode(packageContent.SignatureBytes);

            if (certificateProvider != null)
            {
                X509Certificate2Collection trustedCertificates = certificateProvider.GetTrustedCertificates();
                // An empty collection is treated as a configuration failure and reported before
                // any verification is attempted.
                if (trustedCertificates.Count > 0)
                {
                    result = VerifySignedCms(signedCms, trustedCertificates, packageContent);
                }
                else
                {
                    string errorMessage = "No trusted certificates available for signature verification.";
                    logger?.LogWarning(errorMessage);
                    result = CmsSignatureValidationResult.Failure(errorMessage);
                }
            }
            else
            {
                string errorMessage = "Certificate provider is not configured.";
                logger?.LogWarning(errorMessage);
                result = CmsSignatureValidationResult.Failure(errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Checks the CMS signature and builds the success result with diagnostics.
        /// </summary>
        private CmsSignatureValidationResult VerifySignedCms(SignedCms signedCms, X509Certificate2Collection trustedCertificates, PackageSignatureContent packageContent)
        {
            logger?.LogDebug("Verifying CMS signature against {CertCount} trusted certificates", trustedCertificates.Count);
            // With verifySignatureOnly set to true, CheckSignature checks only the cryptographic
            // signatures, not certificate validity or chains. The trusted collection serves as an
            // extra store for locating signer certificates not embedded in the message.
            signedCms.CheckSignature(trustedCertificates, true);
            logger?.LogInformation("CMS signature verification successful");

            // Only the first signer is used for the reported subject and for the later trust or
            // chain check.
            SignerInfo signerInfo = signedCms.SignerInfos.Count > 0 ? signedCms.SignerInfos[0] : null;
            X509Certificate2 signerCertificate = signerInfo?.Certificate;
            string signerSubject = signerCertificate?.Subject ?? "Unknown";

            // The result starts as a success. ApplyChainValidationIfRequired may then flip IsValid
            // and set ErrorMessage while keeping the diagnostics collected so far.
            CmsSignatureValidationResult result = CmsSignatureValidationResult.Success(signerSubject, null);
            result.DiagnosticMessages.Add("Signature verified by: " + signerSubject);
            result.DiagnosticMessages.Add(string.Format("Trusted certificates used: {0}", trustedCertificates.Count));
            result.DiagnosticMessages.Add(string.Format("Payload size: {0} bytes", packageContent.PayloadBytes.Length));
            result.DiagnosticMessages.Add("Package format: " + packageContent.PackageFormat);

            ApplyChainValidationIfRequired(signedCms, signerCertificate, trustedCertificates, result);

            return result;
        }

        /// <summary>
        /// Applies certificate chain validation when enabled and updates the result accordingly.
        /// </summary>
        private void ApplyChainValidationIfRequired(SignedCms signedCms, X509Certificate2 signerCertificate, X509Certificate2Collection trustedCertificates, CmsSignatureValidationResult result)
        {
            if (enableChainValidation && signerCertificate != null)
            {
                logger?.LogDebug("Performing certificate chain validation per policy: {Policy}", chainPolicy);
                // The validator receives the trusted certificates and the certificates carried
                // inside the CMS message, which may include intermediates.
                CmsChainValidator chainValidator = new CmsChainValidator(chainPolicy, trustedCertificates, signedCms.Certificates);
                CmsChainValidationResult chainResult = chainValidator.ValidateChain(signerCertificate);
                // Chain diagnostics are appended whether or not the chain is valid, so a failed
                // result still explains why.
                result.DiagnosticMessages.AddRange(chainResult.DiagnosticMessages);
                result.ChainValidationResult = chainResult;

                if (chainResult.IsValid)
                {
                    logger?.LogInformation("Certificate chain validation successful");
                    result.DiagnosticMessages.Add("Chain validation policy applied: " + chainPolicy?.ToString());
                }
                else
                {
                    // Falls back to a generic message when the chain result gives none.
                    string errorMessage = chainResult.ErrorMessage ?? "Chain validation failed";
                    logger?.LogWarning("Certificate chain validation failed: {ErrorMessage}", errorMessage);
                    result.IsValid = false;
                    result.ErrorMessage = errorMessage;
                }
            }
            else if (enableChainValidation && signerCertificate == null)
            {
                logger?.LogWarning("Chain validation enabled but no signer certificate found in SignerInfo");
                result.IsValid = false;
                result.ErrorMessage = "Chain validation enabled but signer certificate not available in CMS SignerInfo.";
            }
            else if (signerCertificate == null || !IsTrustedSigner(signerCertificate, trustedCertificates))
            {
                logger?.LogWarning("Signer certificate is not among the trusted certificates");
                result.IsValid = false;
                result.ErrorMessage = "Signer certificate is not among the trusted certificates.";
            }
            else
            {
                result.DiagnosticMessages.Add("Chain validation disabled (signature-only mode).");
            }
        }

        /// <summary>
        /// Determines whether the signer certificate is one of the trusted certificates.
        /// </summary>
        private static bool IsTrustedSigner(X509Certificate2 signerCertificate, X509Certificate2Collection trustedCertificates)
        {
            bool isTrusted = false;

            foreach (X509Certificate2 trustedCertificate in trustedCertificates)
            {
                if (!isTrusted && string.Equals(trustedCertificate.Thumbprint, signerCertificate.Thumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    isTrusted = true;
                }
            }

            return isTrusted;
        }

        /// <summary>
        /// Finds a ZIP entry by full name, ignoring case.
        /// </summary>
        private static ZipArchiveEntry FindEntryCaseInsensitive(ZipArchive zip, string name)
        {
            ZipArchiveEntry foundEntry = null;

            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                if (foundEntry == null && entry.FullName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    foundEntry = entry;
                }
            }

            return foundEntry;
        }

        /// <summary>
        /// Determines whether the ZIP contains the expected CONFIG structure of a payload.
        /// </summary>
        private static bool LooksLikePayloadZip(ZipArchive zip)
        {
            bool isPayload = false;

            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                if (!isPayload &&
                    (entry.FullName.Equals(TeraConfigPath, StringComparison.OrdinalIgnoreCase) ||
                     entry.FullName.Equals(TeraConfigPathWithoutRoot, StringComparison.OrdinalIgnoreCase)))
                {
                    isPayload = true;
                }
            }

            return isPayload;
        }

        /// <summary>
        /// Rejects entry names with parent traversal or absolute paths.
        /// </summary>
        private static bool IsSafeEntryName(string fullName)
        {
            bool isSafe = true;

            if (fullName.Contains(".."))
            {
                isSafe = false;
            }
            else if (fullName.StartsWith("/", StringComparison.Ordinal))
            {
                isSafe = false;
            }

            return isSafe;
        }

        /// <summary>
        /// Reads a ZIP entry into memory, enforcing a maximum size before and after reading.
        /// </summary>
        private static byte[] ReadEntryBytesWithLimit(ZipArchiveEntry entry, long maxBytes, string label, out bool isValid, out string errorMessage)
        {
            byte[] entryBytes = Array.Empty<byte>();
            isValid = true;
            errorMessage = string.Empty;

            if (entry.Length > maxBytes)
            {
                isValid = false;
                errorMessage = string.Format("{0} exceeds allowed size ({1} > {2} bytes).", label, entry.Length, maxBytes);
            }
            else
            {
                using (Stream entryStream = entry.Open())
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    entryStream.CopyTo(memoryStream);

                    // Compares the real decompressed length, which can differ from the declared
                    // entry length, against the same limit.
                    if (memoryStream.Length <= maxBytes)
                    {
                        entryBytes = memoryStream.ToArray();
                    }
                    else
                    {
                        isValid = false;
                        errorMessage = string.Format("{0} exceeds allowed size after read ({1} > {2} bytes).", label, memoryStream.Length, maxBytes);
                    }
                }
            }

            return entryBytes;
        }
    }
}
