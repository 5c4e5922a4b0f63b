/*
 * Reads one encrypted pin file per environment from the certificate persistence manager and turns
 * its text into a ThumbprintPinningSet of signer, issuer and root thumbprints. Load decodes the
 * file as UTF-8. ParsePinningSet splits the text into lines, and ParsePinningLine splits each line
 * into a pin type and a thumbprint list. ParseThumbprintList then normalizes and de-duplicates the
 * thumbprints before AddThumbprintsToSet stores them by type. LoadAcrossEnvironments calls Load
 * for each entry of AllEnvironments and merges the results into one set. Every failure ends in an
 * empty or partial set rather than an exception.
 */
using RENLAVO.CertificateManager.PersistenceManagement;
using SoMoveFlexNetWrapper.Models.Environment;
using SoMoveFlexNetWrapper.Models.Security;
using System;
using System.Collections.Generic;
using System.Text;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Loads thumbprint pinning configuration from the certificate manager.
    /// </summary>
    public sealed class CertificateManagerThumbprintPinningProvider
    {
        #region Static Fields

        /// <summary>
        /// Sets which environments LoadAcrossEnvironments visits and the order in which their pins
        /// are merged.
        /// </summary>
        private static readonly FlexNetEnvironment[] AllEnvironments = new[]
        {
            FlexNetEnvironment.Prod,
            FlexNetEnvironment.Uat,
            FlexNetEnvironment.PreProd
        };

        #endregion

        #region Private Fields

        /// <summary>
        /// When this is null, Load returns an empty set without trying to read any file.
        /// </summary>
        private readonly ICertificatePersistenceManager certificateManager;

        #endregion

        #region Constructor

        public CertificateManagerThumbprintPinningProvider(ICertificatePersistenceManager certificateManager)
        {
            try
            {
                this.certificateManager = certificateManager != null ? certificateManager : null;
            }
            catch (Exception)
            {
                this.certificateManager = null;
            }
        }

        #endregion

        #region Public Methods

        public ThumbprintPinningSet Load(FlexNetEnvironment environment)
        {
            ThumbprintPinningSet result = new ThumbprintPinningSet();

            try
            {
                if (this.certificateManager != null)
                {
                    // Builds the file name from the environment's text form, so a value whose
                    // ToString is "PreProd" reads "thumbprint_pins_preprod".
                    string environmentKey = environment.ToString().ToLowerInvariant();
                    string certificateFileName = "thumbprint_pins_" + environmentKey;

                    byte[] pinningData = this.certificateManager.DecryptCertificateFile(
                        certificateFileName,
                        true);

                    // A missing or zero-length file leaves the empty set created above.
                    if ((pinningData != null) && (pinningData.Length > 0))
                    {
                        string pinningContent = Encoding.UTF8.GetString(pinningData);
                        result = this.ParsePinningSet(pinningContent);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from decryption, decoding or parsing replaces the result with an
                // empty set, so a partly parsed file is never returned.
                result = new ThumbprintPinningSet();
            }

            return result;
        }

        public ThumbprintPinningSet LoadAcrossEnvironments()
        {
            ThumbprintPinningSet aggregatedPinningSet = new ThumbprintPinningSet();

            try
            {
                // Load catches its own exceptions, so an environment whose file fails to load adds
                // nothing and the loop still moves on to the next one.
                foreach (FlexNetEnvironment environment in AllEnvironments)
                {
                    ThumbprintPinningSet environmentPinningSet = this.Load(environment);
                    this.MergePinningSet(aggregatedPinningSet, environmentPinningSet);
                }
            }
            catch (Exception)
            {
            }

            return aggregatedPinningSet;
        }

        private ThumbprintPinningSet ParsePinningSet(string content)
        {
            ThumbprintPinningSet result = new ThumbprintPinningSet();

            if (!string.IsNullOrWhiteSpace(content))
            {
                string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int lineNumber = 0;

                foreach (string line in lines)
                {
                    lineNumber = lineNumber + 1;
                    string trimmedLine = line.Trim();
                    // Lines whose first non-blank character is '#' are skipped as comments.
                    bool isComment = trimmedLine.StartsWith("#", StringComparison.Ordinal);
                    bool isEmpty = string.IsNullOrWhiteSpace(trimmedLine);

                    if (!isComment && !isEmpty)
                    {
                        this.ParsePinningLine(trimmedLine, lineNumber, result);
                    }
                }
            }

            return result;
        }

        private void ParsePinningLine(string line, int lineNumber, ThumbprintPinningSet result)
        {
            int separatorIndex = line.IndexOf('=');
            // Uses the first '=' and requires text on both sides of it. "Signer=AB" has its
            // separator at index 6 and is accepted, while "=AB" and "Signer=" are ignored without
            // error.
            bool hasValidSeparator = separatorIndex > 0 && separatorIndex < line.Length - 1;

            if (hasValidSeparator)
            {
                string pinTypeToken = line.Substring(0, separatorIndex).Trim();
                string thumbprintsToken = line.Substring(separatorIndex + 1).Trim();
                string pinType;
                // Lines with a pin type other than Signer, Issuer or Root are dropped without
                // error.
                bool isValidPinType = this.TryParsePinType(pinTypeToken, out pinType);

                if (isValidPinType)
                {
                    this.AddThumbprintsToSet(pinType, thumbprintsToken, result);
                }
            }
        }

        private void AddThumbprintsToSet(string pinType, string thumbprintList, ThumbprintPinningSet result)
        {
            List<string> normalizedThumbprints = this.ParseThumbprintList(thumbprintList);
            bool hasThumbprints = normalizedThumbprints.Count > 0;

            if (hasThumbprints)
            {
                foreach (string thumbprint in normalizedThumbprints)
                {
                    // pinType has already been set to the canonical spelling by TryParsePinType,
                    // so exactly one of these three flags is true.
                    bool isSigner = string.Equals(pinType, "Signer", StringComparison.OrdinalIgnoreCase);
                    bool isIssuer = string.Equals(pinType, "Issuer", StringComparison.OrdinalIgnoreCase);
                    bool isRoot = string.Equals(pinType, "Root", StringComparison.OrdinalIgnoreCase);

                    if (isSigner)
                    {
                        result.SignerThumbprints.Add(thumbprint);
                    }
                    else if (isIssuer)
                    {
                        result.IssuerThumbprints.Add(thumbprint);
                    }
                    else if (isRoot)
                    {
                        result.RootThumbprints.Add(thumbprint);
                    }
                }
            }
        }

        private List<string> ParseThumbprintList(string thumbprintList)
        {
            List<string> normalizedThumbprints = new List<string>();
            // De-duplication works only within one line's list and ignores case; the order of
            // first appearance is kept.
            HashSet<string> seenThumbprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Splits on both ';' and ','. For example, "ab:cd; AB CD,ef" gives "ab:cd", " AB CD"
            // and "ef". These normalize to "ABCD", "ABCD" (dropped as a duplicate) and "EF".
            string[] thumbprintTokens = thumbprintList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string token in thumbprintTokens)
            {
                string normalized = this.NormalizeThumbprint(token);

                if ((!string.IsNullOrWhiteSpace(normalized)) && seenThumbprints.Add(normalized))
                {
                    normalizedThumbprints.Add(normalized);
                }
            }

            return normalizedThumbprints;
        }

        /// <summary>
        /// Appends every thumbprint of each type from source to the same type in target.
        /// </summary>
        private void MergePinningSet(ThumbprintPinningSet target, ThumbprintPinningSet source)
        {
            foreach (string thumbprint in source.SignerThumbprints)
            {
                target.SignerThumbprints.Add(thumbprint);
            }

            foreach (string thumbprint in source.IssuerThumbprints)
            {
                target.IssuerThumbprints.Add(thumbprint);
            }

            foreach (string thumbprint in source.RootThumbprints)
            {
                target.RootThumbprints.Add(thumbprint);
            }
        }

        /// <summary>
        /// Matches the token regardless of case and returns the canonical spelling, so "signer"
        /// yields "Signer". Anything else returns false with an empty pinType.
        /// </summary>
        private bool TryParsePinType(string token, out string pinType)
        {
            bool result = false;
            pinType = string.Empty;

            bool isSigner = string.Equals(token, "Signer", StringComparison.OrdinalIgnoreCase);
            bool isIssuer = string.Equals(token, "Issuer", StringComparison.OrdinalIgnoreCase);
            bool isRoot = string.Equals(token, "Root", StringComparison.OrdinalIgnoreCase);

            if (isSigner)
            {
                pinType = "Signer";
                result = true;
            }
            else if (isIssuer)
            {
                pinType = "Issuer";
                result = true;
            }
            else if (isRoot)
            {
                pinType = "Root";
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Removes all whitespace and ':' characters and upper-cases the rest, so "ab:cd ef"
        /// becomes "ABCDEF". Other characters are kept unchanged. Null or blank input gives an
        /// empty string, which ParseThumbprintList then drops.
        /// </summary>
        private string NormalizeThumbprint(string value)
        {
            string result = string.Empty;
            bool isValid = !string.IsNullOrWhiteSpace(value);

            if (isValid)
            {
                List<char> normalizedChars = new List<char>();

                foreach (char current in value)
                {
                    bool isWhitespace = char.IsWhiteSpace(current);
                    bool isSeparator = current == ':';

                    if ((!isWhitespace) && (!isSeparator))
                    {
                        normalizedChars.Add(current);
                    }
                }

                result = new string(normalizedChars.ToArray()).ToUpperInvariant();
            }

            return result;
        }

        #endregion
    }
}
