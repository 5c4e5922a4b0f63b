using SoMoveFlexNetWrapper.Contracts.Security;
using SoMoveFlexNetWrapper.Models.Environment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace SoMoveFlexNetWrapper.Services.Security
{
    /// <summary>
    /// Provides trusted code-signing certificates embedded as assembly resources with fallback to the development Resources folder.
    /// </summary>
    public sealed class EmbeddedCertificateProvider : ICertificateProvider
    {
        /// <summary>
        /// Stores the resolved certificate resource path for each configured FlexNet environment.
        /// </summary>
        private readonly Dictionary<FlexNetEnvironment, string> certificateResourceNames;

        /// <summary>
        /// Optional current environment filter used to load only the certificate required by the active runtime environment.
        /// </summary>
        private readonly FlexNetEnvironment? activeEnvironment;

        /// <summary>
        /// Certificates loaded on first request and reused afterwards.
        /// </summary>
        private X509Certificate2Collection cachedCertificates;

        /// <summary>
        /// Initializes a new instance of <see cref="EmbeddedCertificateProvider"/>.
        /// </summary>
        /// <param name="resourceNames">Certificate resource paths by environment.</param>
        /// <param name="activeEnvironment">Optional active environment filter.</param>
        public EmbeddedCertificateProvider(Dictionary<FlexNetEnvironment, string> resourceNames, FlexNetEnvironment? activeEnvironment = null)
        {
            // Blank paths are skipped and the pairs are copied, so later changes to the caller's
            // dictionary have no effect. A null or empty dictionary leaves the provider with no
            // certificates.
            certificateResourceNames = new Dictionary<FlexNetEnvironment, string>();
            this.activeEnvironment = activeEnvironment;

            try
            {
                if (resourceNames != null && resourceNames.Count > 0)
                {
                    foreach (KeyValuePair<FlexNetEnvironment, string> resourceItem in resourceNames)
                    {
                        if (!string.IsNullOrWhiteSpace(resourceItem.Value))
                        {
                            certificateResourceNames[resourceItem.Key] = resourceItem.Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any failure during the copy, no environment is configured, rather than only
                // some of them.
                certificateResourceNames.Clear();
            }
        }

        /// <summary>
        /// Returns the collection of trusted X.509 certificates.
        /// </summary>
        /// <returns>A collection of X509Certificate2 objects representing trusted certificates.</returns>
        public X509Certificate2Collection GetTrustedCertificates()
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();

            try
            {
                // Whatever the first load returns is cached, including an empty collection, so a
                // certificate added later is not seen until a new provider is built.
                if (cachedCertificates != null)
                {
                    certificates = cachedCertificates;
                }
                else
                {
                    certificates = LoadTrustedCertificates();
                    cachedCertificates = certificates;
                }
            }
            catch (Exception)
            {
                // A failed load is cached as an empty collection, so later calls return empty
                // without retrying.
                certificates = new X509Certificate2Collection();
                cachedCertificates = certificates;
            }

            return certificates;
        }

        /// <summary>
        /// Determines whether the certificate provider is available and has certificates loaded.
        /// </summary>
        /// <returns>True if the provider has certificates available; otherwise false.</returns>
        public bool IsAvailable()
        {
            bool isAvailable = false;

            try
            {
                // Calling this triggers the first load if it has not happened yet.
                isAvailable = GetTrustedCertificates().Count > 0;
            }
            catch (Exception)
            {
                isAvailable = false;
            }

            return isAvailable;
        }

        /// <summary>
        /// Gets diagnostic information about the provider state.
        /// </summary>
        /// <returns>A string containing diagnostic information.</returns>
        public string GetDiagnostics()
        {
            string diagnostics = string.Empty;

            try
            {
                X509Certificate2Collection certificates = GetTrustedCertificates();
                List<string> lines = new List<string>
                {
                    string.Format("EmbeddedCertificateProvider: {0} certificates loaded", certificates.Count)
                };

                foreach (X509Certificate2 certificate in certificates)
                {
                    lines.Add("  - Subject: " + certificate.Subject);
                    lines.Add("    Issuer: " + certificate.Issuer);
                    lines.Add("    Thumbprint: " + certificate.Thumbprint);
                    lines.Add(string.Format("    Valid from {0:yyyy-MM-dd} to {1:yyyy-MM-dd}", certificate.NotBefore, certificate.NotAfter));
                }

                diagnostics = string.Join(System.Environment.NewLine, lines);
            }
            catch (Exception ex)
            {
                diagnostics = "EmbeddedCertificateProvider: ERROR - " + ex.Message;
            }

            return diagnostics;
        }

        /// <summary>
        /// Loads trusted certificates from embedded resources or the development Resources folder.
        /// </summary>
        /// <returns>A collection of loaded certificates.</returns>
        private X509Certificate2Collection LoadTrustedCertificates()
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();
            Assembly currentAssembly = typeof(EmbeddedCertificateProvider).Assembly;
            string[] availableResourceNames = currentAssembly.GetManifestResourceNames();

            // Ignoring case, two environments that map to the same resource path load that
            // certificate only once.
            HashSet<string> loadedResourceNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<FlexNetEnvironment, string> resourceItem in certificateResourceNames)
            {
                if (ShouldLoadEnvironmentResource(resourceItem.Key) &&
                    !loadedResourceNames.Contains(resourceItem.Value) &&
                    TryLoadCertificateResource(currentAssembly, availableResourceNames, resourceItem, certificates))
                {
                    // The path is recorded only after a successful load, so a path that failed for
                    // one environment is tried again for the next.
                    loadedResourceNames.Add(resourceItem.Value);
                }
            }

            return certificates;
        }

        /// <summary>
        /// Determines whether the certificate for a given environment should be loaded based on the active environment filter.
        /// </summary>
        private bool ShouldLoadEnvironmentResource(FlexNetEnvironment environment)
        {
            bool shouldLoad = true;

            // Without an active environment, every configured environment is loaded.
            if (activeEnvironment.HasValue && environment != activeEnvironment.Value)
            {
                shouldLoad = false;
            }

            return shouldLoad;
        }

        /// <summary>
        /// Attempts to load a certificate resource, supporting both embedded resource and filesystem fallback scenarios.
        /// </summary>
        private bool TryLoadCertificateResource(
            Assembly assembly,
            IReadOnlyList<string> manifestNames,
            KeyValuePair<FlexNetEnvironment, string> resourceItem,
            X509Certificate2Collection targetCollection)
        {
            bool isLoaded = false;

            try
            {
                // An embedded resource takes precedence, and the file system is searched only when
                // no manifest resource matches.
                using (Stream? embeddedStream = OpenResourceStream(assembly, manifestNames, resourceItem.Value) ?? OpenFileSystemCertificateStream(resourceItem.Value))
                {
                    if (embeddedStream is not null)
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            embeddedStream.CopyTo(memoryStream);
                            // The whole stream is buffered because PEM detection and the
                            // certificate constructor both work on a byte array.
                            X509Certificate2 certificate = LoadCertificate(memoryStream.ToArray(), resourceItem.Value);
                            targetCollection.Add(certificate);
                            isLoaded = true;
                        }
                    }
                    else
                    {
                        BuildAvailableResourceList(manifestNames);
                    }
                }
            }
            catch (Exception)
            {
                // A resource that is missing or unreadable is skipped, so one bad entry does not
                // stop the others from loading.
                isLoaded = false;
            }

            return isLoaded;
        }

        /// <summary>
        /// Opens a certificate resource stream by first checking embedded resources, then attempting filename-based matching for legacy resource names.
        /// </summary>
        private static Stream? OpenResourceStream(Assembly assembly, IReadOnlyList<string> manifestNames, string requestedName)
        {
            Stream? resourceStream = null;

            // First try exact manifest resource match
            resourceStream = assembly.GetManifestResourceStream(requestedName);

            // If not found, try fallback: match by filename
            if (resourceStream is null)
            {
                // Only the file name part of the requested path is compared with manifest names in
                // the fallback.
                string fileName = Path.GetFileName(requestedName);
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    List<string> matches = FindManifestResourceMatches(manifestNames, fileName);

                    // Zero matches leave the stream null, and the caller then tries the file
                    // system.
                    if (matches.Count == 1)
                    {
                        resourceStream = assembly.GetManifestResourceStream(matches[0]);
                    }
                    else if (matches.Count > 1)
                    {
                        // Multiple matches - prefer one from Resources folder in manifest
                        string preferredMatch = FindPreferredResourceMatch(matches);
                        if (!string.IsNullOrWhiteSpace(preferredMatch))
                        {
                            resourceStream = assembly.GetManifestResourceStream(preferredMatch);
                        }
                    }
                }
            }

            return resourceStream;
        }

        /// <summary>
        /// Collects manifest names that end with the file name, ignoring case.
        /// </summary>
        private static List<string> FindManifestResourceMatches(IReadOnlyList<string> manifestNames, string fileName)
        {
            List<string> matches = new List<string>();

            foreach (string manifestName in manifestNames)
            {
                if (manifestName.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add(manifestName);
                }
            }

            return matches;
        }

        /// <summary>
        /// Returns the first match containing ".Resources.", or an empty string when none does. In
        /// that case no resource is opened.
        /// </summary>
        private static string FindPreferredResourceMatch(List<string> matches)
        {
            string preferredMatch = string.Empty;

            foreach (string match in matches)
            {
                if (string.IsNullOrWhiteSpace(preferredMatch) &&
                    match.IndexOf(".Resources.", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    preferredMatch = match;
                }
            }

            return preferredMatch;
        }

        /// <summary>
        /// Opens a certificate from the filesystem Resources folder in the subproject directory.
        /// </summary>
        private static Stream? OpenFileSystemCertificateStream(string requestedName)
        {
            Stream? fileStream = null;

            string fileName = Path.GetFileName(requestedName);
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // Probed in order, and the first existing file wins. The third path climbs three
                // directory levels above the base directory.
                string[] possiblePaths = new string[]
                {
                    // When running from Debug folder: search Resources subfolder
                    Path.Combine(baseDir, "Resources", fileName),
                    // When running directly
                    Path.Combine(baseDir, fileName),
                    // Try relative path walking up to find Resources
                    Path.Combine(baseDir, "..", "..", "..", "Resources", fileName)
                };

                foreach (string path in possiblePaths)
                {
                    if (fileStream is null)
                    {
                        // GetFullPath resolves the ".." segments before the existence check.
                        string fullPath = Path.GetFullPath(path);
                        if (File.Exists(fullPath))
                        {
                            fileStream = File.OpenRead(fullPath);
                        }
                    }
                }
            }

            return fileStream;
        }

        /// <summary>
        /// Loads a certificate from raw bytes or PEM text.
        /// </summary>
        private static X509Certificate2 LoadCertificate(byte[] certificateBytes, string resourceName)
        {
            X509Certificate2 certificate;

            // Both markers must appear for the bytes to be treated as PEM. Anything else goes to
            // the constructor as raw bytes.
            if (ContainsPemCertificate(certificateBytes))
            {
                byte[] derBytes = ConvertPemToDerBytes(certificateBytes, resourceName);
                certificate = new X509Certificate2(derBytes);
            }
            else
            {
                certificate = new X509Certificate2(certificateBytes);
            }

            return certificate;
        }

        /// <summary>
        /// Detects whether the loaded bytes contain PEM certificate markers.
        /// </summary>
        private static bool ContainsPemCertificate(byte[] certificateBytes)
        {
            bool isPem = false;

            // The bytes are decoded as ASCII only to search for the markers. A binary certificate
            // simply matches nothing.
            string certificateText = System.Text.Encoding.ASCII.GetString(certificateBytes);
            if (certificateText.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal) >= 0 &&
                certificateText.IndexOf("-----END CERTIFICATE-----", StringComparison.Ordinal) >= 0)
            {
                isPem = true;
            }

            return isPem;
        }

        /// <summary>
        /// Converts PEM text without private keys into DER bytes.
        /// </summary>
        private static byte[] ConvertPemToDerBytes(byte[] certificateBytes, string resourceName)
        {
            byte[] derBytes = Array.Empty<byte>();

            string certificateText = System.Text.Encoding.ASCII.GetString(certificateBytes);
            const string beginMarker = "-----BEGIN CERTIFICATE-----";
            const string endMarker = "-----END CERTIFICATE-----";
            int beginIndex = certificateText.IndexOf(beginMarker, StringComparison.Ordinal);
            int endIndex = certificateText.IndexOf(endMarker, StringComparison.Ordinal);

            // Only the first certificate block is converted, and any further blocks are ignored.
            // If the end marker does not follow the begin marker, an empty array comes back and
            // the constructor's failure is caught in TryLoadCertificateResource.
            if (beginIndex >= 0 && endIndex > beginIndex)
            {
                beginIndex += beginMarker.Length;
                // Line breaks inside the block are removed before Base64 decoding.
                string certificateTextContent = certificateText.Substring(beginIndex, endIndex - beginIndex)
                    .Replace("\r", string.Empty)
                    .Replace("\n", string.Empty)
                    .Trim();

                derBytes = Convert.FromBase64String(certificateTextContent);
            }

            return derBytes;
        }

        /// <summary>
        /// Builds an available resource list diagnostic string.
        /// </summary>
        private static string BuildAvailableResourceList(IReadOnlyList<string> manifestNames)
        {
            string resourceList = string.Empty;

            foreach (string name in manifestNames)
            {
                resourceList = string.IsNullOrEmpty(resourceList) ? name : resourceList + ", " + name;
            }

            return resourceList;
        }
    }
}
