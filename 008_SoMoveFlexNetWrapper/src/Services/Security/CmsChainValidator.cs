/*
 * Checks a CMS signer certificate against a CmsChainValidationPolicy in a fixed order. The order
 * is: signer thumbprint pinning, then the weak signature algorithm check, and then, when the
 * policy requires chain trust, an X509Chain build. That build uses the supplied intermediates and
 * roots, and is followed by depth, build status, issuer pin, root pin and trust anchor checks.
 * Each step appends diagnostics to one shared CmsChainValidationResult. The first step that fails
 * sets IsValid to false and ErrorMessage, and no later step runs. Only a full chain success fills
 * ChainElements. Exceptions are caught and reported in the result instead of being thrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using SoMoveFlexNetWrapper.Models.Security;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Validates signer certificates and their chains during CMS verification.
    /// </summary>
    public sealed class CmsChainValidator
    {
        #region Private Fields

        /// <summary>
        /// Supplies the pin lists, depth limit, revocation settings and flags that every check
        /// reads.
        /// </summary>
        private readonly CmsChainValidationPolicy policy;
        /// <summary>
        /// These certificates are added to the chain's ExtraStore and are also the only roots
        /// ApplyTrustAnchorPolicy accepts.
        /// </summary>
        private readonly X509Certificate2Collection trustedRoots;
        private readonly X509Certificate2Collection otherCerts;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CmsChainValidator"/> class.
        /// </summary>
        /// <param name="policy">Validation policy specifying chain requirements.</param>
        /// <param name="trustedRoots">Collection of trusted root certificates for validation.</param>
        /// <param name="otherCerts">Collection of additional intermediate certificates for chain building.</param>
        public CmsChainValidator(
            CmsChainValidationPolicy policy,
            X509Certificate2Collection trustedRoots,
            X509Certificate2Collection otherCerts = null)
        {
            try
            {
                // A null policy falls back to CmsChainValidationPolicy.OfflineDeterministic(), and
                // null collections become empty ones, so the checks below never see null fields.
                this.policy = policy != null ? policy : CmsChainValidationPolicy.OfflineDeterministic();
                this.trustedRoots = trustedRoots != null ? trustedRoots : new X509Certificate2Collection();
                this.otherCerts = otherCerts != null ? otherCerts : new X509Certificate2Collection();
            }
            catch (Exception)
            {
                this.policy = CmsChainValidationPolicy.OfflineDeterministic();
                this.trustedRoots = new X509Certificate2Collection();
                this.otherCerts = new X509Certificate2Collection();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validates the certificate chain for the specified signer certificate.
        /// </summary>
        /// <param name="signerCertificate">The signer certificate to validate.</param>
        /// <returns>CmsChainValidationResult indicating success or failure.</returns>
        public CmsChainValidationResult ValidateChain(X509Certificate2 signerCertificate)
        {
            // IsValid starts false, so any path that does not set it to true reports a failure.
            CmsChainValidationResult result = new CmsChainValidationResult();

            try
            {
                bool shouldContinueValidation = signerCertificate != null;

                if (shouldContinueValidation)
                {
                    bool signerPinningValid = this.ApplySignerPinningPolicy(signerCertificate, result);
                    shouldContinueValidation = signerPinningValid;

                    if (shouldContinueValidation)
                    {
                        bool signatureAlgorithmValid = this.ApplySignatureAlgorithmPolicy(signerCertificate, result);
                        shouldContinueValidation = signatureAlgorithmValid;
                    }

                    if (shouldContinueValidation)
                    {
                        // When chain trust is not required, the result is valid after the pinning
                        // and algorithm checks alone, and ChainElements stays null.
                        bool skipChainTrust = !this.policy.RequireChainTrust;

                        if (skipChainTrust)
                        {
                            result.IsValid = true;
                            result.DiagnosticMessages.Add("Chain validation disabled (signature-only mode).");
                        }
                        else
                        {
                            this.ValidateTrustedChain(signerCertificate, result);
                        }
                    }
                }
                else
                {
                    result.IsValid = false;
                    result.ErrorMessage = "Signer certificate is null.";
                    result.DiagnosticMessages.Add(result.ErrorMessage);
                }
            }
            catch (Exception exceptionDetail)
            {
                result.IsValid = false;
                // ErrorMessage holds only the exception message, while the diagnostic line holds
                // the exception's full text.
                result.ErrorMessage = "Chain validation exception: " + exceptionDetail.Message;
                result.DiagnosticMessages.Add(string.Format("Exception: {0}", exceptionDetail));
            }

            return result;
        }

        #endregion

        #region Private Validation Helpers

        private bool ApplySignerPinningPolicy(
            X509Certificate2 signerCertificate,
            CmsChainValidationResult result)
        {
            bool passed = true;
            // A null or empty signer pin list means no signer pinning; the null-conditional Count
            // compares false against 0, so the check passes.
            bool hasPinnedSigners = this.policy.AllowedSignerThumbprints?.Count > 0;

            if (hasPinnedSigners)
            {
                // Thumbprints are normalized before comparison, so pins written with colons,
                // spaces or lower case still match.
                string signerThumbprint = signerCertificate.Thumbprint ?? string.Empty;
                bool isPinnedSigner = ContainsPinnedThumbprint(
                    this.policy.AllowedSignerThumbprints,
                    signerThumbprint);

                if (isPinnedSigner)
                {
                    result.DiagnosticMessages.Add("Signer pinning check passed: " + signerThumbprint);
                }
                else
                {
                    passed = false;
                    result.IsValid = false;
                    result.ErrorMessage = "Signer certificate thumbprint not in allowed list: " + signerThumbprint;
                    result.DiagnosticMessages.Add("Signer thumbprint " + signerThumbprint + " is not pinned.");
                }
            }

            return passed;
        }

        private bool ApplySignatureAlgorithmPolicy(
            X509Certificate2 signerCertificate,
            CmsChainValidationResult result)
        {
            bool passed = true;

            if (this.policy.RejectWeakSignatureAlgorithms)
            {
                // A certificate with no algorithm name is checked as "Unknown", which contains
                // none of the weak names and is therefore accepted.
                string signatureAlgorithm = signerCertificate.SignatureAlgorithm?.FriendlyName ?? "Unknown";
                // For example, "sha1RSA" contains "sha1" and is rejected, while "sha256RSA"
                // passes.
                bool isWeakAlgorithm = IsWeakSignatureAlgorithm(signatureAlgorithm);

                if (isWeakAlgorithm)
                {
                    passed = false;
                    result.IsValid = false;
                    result.ErrorMessage = "Signer uses weak signature algorithm: " + signatureAlgorithm;
                    result.DiagnosticMessages.Add("Weak algorithm rejected: " + signatureAlgorithm);
                }
                else
                {
                    result.DiagnosticMessages.Add("Signature algorithm acceptable: " + signatureAlgorithm);
                }
            }

            return passed;
        }

        private void ValidateTrustedChain(
            X509Certificate2 signerCertificate,
            CmsChainValidationResult result)
        {
            using (X509Chain chain = new X509Chain())
            {
                this.ConfigureChainPolicy(chain);
                this.AddExtraCertificates(chain);

                // Build returns false whenever a chain status error is not allowed by the policy's
                // VerificationFlags. The chain elements it did find are still available for the
                // depth count below.
                bool chainBuilt = chain.Build(signerCertificate);
                result.DiagnosticMessages.Add(string.Format("Chain element count: {0}", chain.ChainElements.Count));

                bool shouldContinueValidation = true;

                if (shouldContinueValidation)
                {
                    // Depth is checked before the build result, so a chain that is too long is
                    // reported as a depth failure even when the build also failed.
                    bool depthValid = this.ValidateChainDepth(chain, result);
                    shouldContinueValidation = depthValid;
                }

                if (shouldContinueValidation)
                {
                    if (chainBuilt)
                    {
                        bool issuerPinningValid = this.ApplyIssuerPinningPolicy(chain, result);
                        shouldContinueValidation = issuerPinningValid;
                    }
                    else
                    {
                        shouldContinueValidation = false;
                        // Only reached when Build returned false; the platform's chain status
                        // reasons become the error message.
                        ApplyChainBuildFailure(chain, result);
                    }
                }

                if (shouldContinueValidation)
                {
                    bool rootPinningValid = this.ApplyRootPinningPolicy(chain, result);
                    shouldContinueValidation = rootPinningValid;
                }

                if (shouldContinueValidation)
                {
                    bool trustAnchorValid = this.ApplyTrustAnchorPolicy(chain, result);
                    shouldContinueValidation = trustAnchorValid;
                }

                if (shouldContinueValidation)
                {
                    result.IsValid = true;
                    result.ErrorMessage = null;
                    result.DiagnosticMessages.Add("Certificate chain validation successful.");
                    // Chain element details are recorded only here, after every check has passed.
                    PopulateChainElements(chain, result);
                }
            }
        }

        private void ConfigureChainPolicy(X509Chain chain)
        {
            chain.ChainPolicy.RevocationMode = this.policy.RevocationMode;
            chain.ChainPolicy.VerificationFlags = this.policy.VerificationFlags;
            // The five-second timeout limits how long the chain build waits on any network
            // retrieval that the revocation mode triggers.
            chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(5);
        }

        private void AddExtraCertificates(X509Chain chain)
        {
            X509Certificate2Enumerator otherCertEnumerator = this.otherCerts.GetEnumerator();
            while (otherCertEnumerator.MoveNext())
            {
                X509Certificate2 otherCert = otherCertEnumerator.Current;
                // Intermediates and trusted roots are both placed only in ExtraStore. A chain
                // ending at one of these roots is therefore still reported as UntrustedRoot unless
                // the platform trusts it too, and ApplyTrustAnchorPolicy covers that case.
                chain.ChainPolicy.ExtraStore.Add(otherCert);
            }

            X509Certificate2Enumerator trustedRootEnumerator = this.trustedRoots.GetEnumerator();
            while (trustedRootEnumerator.MoveNext())
            {
                X509Certificate2 trustedRootCert = trustedRootEnumerator.Current;
                chain.ChainPolicy.ExtraStore.Add(trustedRootCert);
            }
        }

        private bool ValidateChainDepth(X509Chain chain, CmsChainValidationResult result)
        {
            bool passed = true;
            // A negative MaxChainDepth turns the limit off, and 0 allows only the signer
            // certificate itself.
            bool enforceDepthLimit = this.policy.MaxChainDepth >= 0;
            // Depth counts the certificates above the signer. For example, signer, intermediate
            // and root give 3 elements and a depth of 2, which fails when MaxChainDepth is 1 ("2 >
            // 1").
            int chainDepth = chain.ChainElements.Count - 1;
            bool exceedsDepthLimit = chainDepth > this.policy.MaxChainDepth;

            if (enforceDepthLimit && exceedsDepthLimit)
            {
                passed = false;
                result.IsValid = false;
                result.ErrorMessage = string.Format(
                    "Certificate chain exceeds max depth ({0} > {1})",
                    chainDepth,
                    this.policy.MaxChainDepth);
                result.DiagnosticMessages.Add(result.ErrorMessage);
            }

            return passed;
        }

        private static void ApplyChainBuildFailure(X509Chain chain, CmsChainValidationResult result)
        {
            List<string> chainStatusMessages = new List<string>();

            // Each status is kept as "Status: information". The parts are joined with "; " into
            // ErrorMessage and also logged one by one as diagnostics.
            foreach (X509ChainStatus chainStatus in chain.ChainStatus)
            {
                string statusMessage = string.Format(
                    "{0}: {1}",
                    chainStatus.Status,
                    chainStatus.StatusInformation);

                chainStatusMessages.Add(statusMessage);
                result.DiagnosticMessages.Add(string.Format(
                    "Chain status: {0} - {1}",
                    chainStatus.Status,
                    chainStatus.StatusInformation));
            }

            result.IsValid = false;
            result.ErrorMessage = "Certificate chain validation failed: " + string.Join("; ", chainStatusMessages);
        }

        private bool ApplyIssuerPinningPolicy(X509Chain chain, CmsChainValidationResult result)
        {
            bool passed = true;
            bool hasPinnedIssuers = this.policy.AllowedIssuerThumbprints?.Count > 0;
            // Element 0 is the signer, so element 1 is its direct issuer. A single-element chain,
            // such as a self-signed signer, skips issuer pinning and passes.
            bool chainHasIssuer = chain.ChainElements.Count > 1;

            if (hasPinnedIssuers && chainHasIssuer)
            {
                // A null certificate at this position leaves the check passed.
                X509Certificate2 issuerCert = chain.ChainElements[1]?.Certificate;

                if (issuerCert != null)
                {
                    string issuerThumbprint = issuerCert.Thumbprint ?? string.Empty;
                    bool isPinnedIssuer = ContainsPinnedThumbprint(
                        this.policy.AllowedIssuerThumbprints,
                        issuerThumbprint);

                    if (isPinnedIssuer)
                    {
                        result.DiagnosticMessages.Add("Issuer pinning check passed: " + issuerThumbprint);
                    }
                    else
                    {
                        passed = false;
                        result.IsValid = false;
                        result.ErrorMessage = "Issuer certificate thumbprint not in allowed list: " + issuerThumbprint;
                        result.DiagnosticMessages.Add("Issuer thumbprint " + issuerThumbprint + " is not pinned.");
                    }
                }
            }

            return passed;
        }

        private bool ApplyRootPinningPolicy(X509Chain chain, CmsChainValidationResult result)
        {
            bool passed = true;
            bool hasPinnedRoots = this.policy.AllowedRootThumbprints?.Count > 0;

            if (hasPinnedRoots)
            {
                X509Certificate2 rootCert = GetRootCertificate(chain);

                if (rootCert != null)
                {
                    string rootThumbprint = rootCert.Thumbprint ?? string.Empty;
                    // Self-issued status is only logged. It helps spot a chain that ended at an
                    // intermediate rather than at a real root, but it does not change the outcome.
                    bool isSelfIssued = string.Equals(rootCert.Subject, rootCert.Issuer, StringComparison.OrdinalIgnoreCase);

                    result.DiagnosticMessages.Add(string.Format(
                        "Chain termination certificate: Subject='{0}', Thumbprint='{1}', SelfIssued={2}",
                        rootCert.Subject,
                        rootThumbprint,
                        isSelfIssued));

                    bool isPinnedRoot = ContainsPinnedThumbprint(
                        this.policy.AllowedRootThumbprints,
                        rootThumbprint);

                    if (isPinnedRoot)
                    {
                        result.DiagnosticMessages.Add("Root pinning check passed: " + rootThumbprint);
                    }
                    else
                    {
                        passed = false;
                        result.IsValid = false;
                        result.ErrorMessage = "Root certificate thumbprint not in allowed list: " + rootThumbprint;
                        result.DiagnosticMessages.Add("Root thumbprint " + rootThumbprint + " is not pinned.");
                    }
                }
                else
                {
                    // With root pins set, a chain with no elements fails, because nothing can be
                    // matched against them.
                    passed = false;
                    result.IsValid = false;
                    result.ErrorMessage = "Root certificate is not available in chain elements.";
                    result.DiagnosticMessages.Add("Root pinning check failed: no terminating certificate found.");
                }
            }

            return passed;
        }

        /// <summary>
        /// A chain that the platform does not trust on its own must end at one of the supplied
        /// trusted roots.
        /// </summary>
        private bool ApplyTrustAnchorPolicy(X509Chain chain, CmsChainValidationResult result)
        {
            bool needsSuppliedRoot = false;
            foreach (X509ChainStatus chainStatus in chain.ChainStatus)
            {
                // Build reports success with these statuses only when the policy's
                // VerificationFlags allow them. This step then decides whether the chain's end is
                // acceptable.
                if ((chainStatus.Status & (X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain)) != 0)
                {
                    needsSuppliedRoot = true;
                }
            }

            if (!needsSuppliedRoot)
            {
                // A chain the platform already trusts needs no supplied root.
                return true;
            }

            X509Certificate2 rootCert = GetRootCertificate(chain);
            string rootThumbprint = NormalizeThumbprint(rootCert?.Thumbprint);
            bool isSuppliedRoot = false;
            foreach (X509Certificate2 trustedRoot in this.trustedRoots)
            {
                // An empty root thumbprint never matches, so a chain with no elements fails this
                // check whenever anchoring is required.
                if (rootThumbprint.Length > 0 && string.Equals(NormalizeThumbprint(trustedRoot.Thumbprint), rootThumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    isSuppliedRoot = true;
                }
            }

            if (!isSuppliedRoot)
            {
                result.IsValid = false;
                result.ErrorMessage = "Chain does not terminate at a trusted root: " + rootThumbprint;
                result.DiagnosticMessages.Add(result.ErrorMessage);
            }

            return isSuppliedRoot;
        }

        /// <summary>
        /// Returns the last chain element's certificate, or null when the chain has no elements.
        /// </summary>
        private static X509Certificate2 GetRootCertificate(X509Chain chain)
        {
            X509Certificate2 rootCert = null;
            bool chainHasElements = chain.ChainElements.Count > 0;

            if (chainHasElements)
            {
                int lastIndex = chain.ChainElements.Count - 1;
                rootCert = chain.ChainElements[lastIndex]?.Certificate;
            }

            return rootCert;
        }

        private static void PopulateChainElements(X509Chain chain, CmsChainValidationResult result)
        {
            List<CmsChainElement> chainElements = new List<CmsChainElement>();
            X509ChainElementEnumerator chainElementEnumerator = chain.ChainElements.GetEnumerator();

            while (chainElementEnumerator.MoveNext())
            {
                X509ChainElement currentElement = chainElementEnumerator.Current;
                // Missing certificates are recorded as "Unknown", with DateTime.MinValue for the
                // validity dates.
                string subject = currentElement.Certificate?.Subject ?? "Unknown";
                string issuer = currentElement.Certificate?.Issuer ?? "Unknown";
                string thumbprint = currentElement.Certificate?.Thumbprint ?? "Unknown";
                DateTime notBefore = currentElement.Certificate?.NotBefore ?? DateTime.MinValue;
                DateTime notAfter = currentElement.Certificate?.NotAfter ?? DateTime.MinValue;
                string elementStatus = BuildChainElementStatus(currentElement);

                chainElements.Add(new CmsChainElement
                {
                    Subject = subject,
                    Issuer = issuer,
                    Thumbprint = thumbprint,
                    NotBefore = notBefore,
                    NotAfter = notAfter,
                    Status = elementStatus
                });
            }

            result.ChainElements = chainElements;
        }

        private static string BuildChainElementStatus(X509ChainElement chainElement)
        {
            // Returns "OK" for an element with no status entries. Otherwise it joins the status
            // flag names with "; ", for example "UntrustedRoot; RevocationStatusUnknown".
            string elementStatus = "OK";
            bool hasChainElementStatus = chainElement.ChainElementStatus.Length > 0;

            if (hasChainElementStatus)
            {
                List<string> statusDescriptions = new List<string>();
                X509ChainStatus[] chainElementStatuses = chainElement.ChainElementStatus;

                foreach (X509ChainStatus status in chainElementStatuses)
                {
                    string statusDescription = status.Status.ToString();
                    statusDescriptions.Add(statusDescription);
                }

                elementStatus = string.Join("; ", statusDescriptions);
            }

            return elementStatus;
        }

        private static bool IsWeakSignatureAlgorithm(string algorithmName)
        {
            bool isWeak = false;
            // The match is a case-insensitive substring search, so any friendly name containing
            // one of these strings counts as weak.
            string[] weakAlgorithms = new[] { "md5", "sha1", "md2", "md4" };

            foreach (string weakAlgorithm in weakAlgorithms)
            {
                bool notYetWeak = !isWeak;

                // Once a match is found, later names are not tested, so isWeak cannot be reset to
                // false.
                if (notYetWeak)
                {
                    bool containsWeakAlgorithm = algorithmName.IndexOf(
                        weakAlgorithm,
                        StringComparison.OrdinalIgnoreCase) >= 0;

                    isWeak = containsWeakAlgorithm;
                }
            }

            return isWeak;
        }

        private static bool ContainsPinnedThumbprint(
            IEnumerable<string> pinnedThumbprints,
            string candidateThumbprint)
        {
            bool contains = false;
            string normalizedCandidate = NormalizeThumbprint(candidateThumbprint);
            // A blank or null candidate never matches, even when the pinned list holds blank
            // entries.
            bool shouldCheck = !string.IsNullOrWhiteSpace(normalizedCandidate);

            if (shouldCheck)
            {
                foreach (string pinnedThumbprint in pinnedThumbprints)
                {
                    bool notYetContains = !contains;

                    // Once a match is found, later pins are not compared, so contains cannot be
                    // reset to false.
                    if (notYetContains)
                    {
                        string normalizedPinnedThumbprint = NormalizeThumbprint(pinnedThumbprint);
                        bool isMatch = string.Equals(
                            normalizedPinnedThumbprint,
                            normalizedCandidate,
                            StringComparison.OrdinalIgnoreCase);

                        contains = isMatch;
                    }
                }
            }

            return contains;
        }

        /// <summary>
        /// Uses the same rules as CertificateManagerThumbprintPinningProvider.NormalizeThumbprint:
        /// it removes whitespace and ':' and upper-cases the rest. Null or blank input gives an
        /// empty string.
        /// </summary>
        private static string NormalizeThumbprint(string thumbprint)
        {
            string result = string.Empty;

            if (!string.IsNullOrWhiteSpace(thumbprint))
            {
                List<char> normalizedChars = new List<char>();

                foreach (char currentChar in thumbprint)
                {
                    bool isWhitespace = char.IsWhiteSpace(currentChar);
                    bool isSeparator = currentChar == ':';

                    if ((!isWhitespace) && (!isSeparator))
                    {
                        normalizedChars.Add(currentChar);
                    }
                }

                result = new string(normalizedChars.ToArray()).ToUpperInvariant();
            }

            return result;
        }

        #endregion
    }
}
