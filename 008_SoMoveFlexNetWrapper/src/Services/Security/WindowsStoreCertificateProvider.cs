/*
 * Collects certificates from the Windows Root and CertificateAuthority stores of the local machine
 * and the current user, keeping only those whose thumbprints were given at construction.
 * Thumbprints on both sides are normalized to uppercase with spaces and colons removed, and each
 * appears at most once in the result. GetTrustedCertificates opens the stores again on every call,
 * and both IsAvailable and GetDiagnostics call it, so each reflects the stores at that moment.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using SoMoveFlexNetWrapper.Contracts.Security;

namespace SoMoveFlexNetWrapper.Services.Security
{
    public sealed class WindowsStoreCertificateProvider : ICertificateProvider
    {
        /// <summary>
        /// The search order is LocalMachine Root, LocalMachine CertificateAuthority, CurrentUser
        /// Root, then CurrentUser CertificateAuthority. When a thumbprint appears in several
        /// stores, the certificate from the first store in that order is the one returned.
        /// </summary>
        private static readonly StoreName[] CandidateStores =
        {
            StoreName.Root,
            StoreName.CertificateAuthority
        };

        private static readonly StoreLocation[] CandidateLocations =
        {
            StoreLocation.LocalMachine,
            StoreLocation.CurrentUser
        };

        /// <summary>
        /// Holds normalized thumbprints. An empty set matches nothing, so every search then returns
        /// an empty collection and IsAvailable is false.
        /// </summary>
        private readonly HashSet<string> requiredThumbprints =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public WindowsStoreCertificateProvider(IEnumerable<string> requiredThumbprints)
        {
            // Null or blank entries, and entries that hold only whitespace and colons, are
            // skipped, and duplicates collapse. If enumerating the input throws, the whole set is
            // cleared instead of being kept partially filled.
            try
            {
                if (requiredThumbprints != null)
                {
                    foreach (string requiredThumbprint in requiredThumbprints)
                    {
                        string normalizedThumbprint = NormalizeThumbprint(requiredThumbprint);

                        if (!string.IsNullOrWhiteSpace(normalizedThumbprint))
                        {
                            this.requiredThumbprints.Add(normalizedThumbprint);
                        }
                    }
                }

                _ = this.requiredThumbprints.Count;
            }
            catch (Exception)
            {
                this.requiredThumbprints.Clear();
            }
        }

        public X509Certificate2Collection GetTrustedCertificates()
        {
            X509Certificate2Collection loadedCertificates = new X509Certificate2Collection();

            // An exception outside the per-store open ends the search early and returns the
            // matches collected up to that point.
            try
            {
                HashSet<string> seenThumbprints =
                    new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (StoreLocation storeLocation in CandidateLocations)
                {
                    foreach (StoreName storeName in CandidateStores)
                    {
                        // Each store is opened read-only. OpenExistingOnly makes a missing store
                        // fail to open instead of being created, and such a store is skipped.
                        using (X509Store store = new X509Store(storeName, storeLocation))
                        {
                            bool opened = false;

                            try
                            {
                                store.Open(OpenFlags.OpenExistingOnly);
                                opened = true;
                            }
                            catch (Exception)
                            {
                                opened = false;
                            }

                            if (!opened)
                            {
                                continue;
                            }

                            AddMatchingCertificatesFromStore(
                                store,
                                seenThumbprints,
                                loadedCertificates);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return loadedCertificates;
        }

        /// <summary>
        /// True when at least one required certificate is found, even if others are missing;
        /// GetDiagnostics lists the ones that are absent.
        /// </summary>
        public bool IsAvailable()
        {
            bool available = false;

            try
            {
                available = GetTrustedCertificates().Count > 0;
            }
            catch (Exception)
            {
                available = false;
            }

            return available;
        }

        /// <summary>
        /// Produces three lines: the requested and loaded counts (for example requested=2,
        /// loaded=1), the stores searched, and the missing thumbprints. The error branch covers
        /// failures while building these lines, because the certificate search catches its own
        /// failures.
        /// </summary>
        public string GetDiagnostics()
        {
            string diagnostics = string.Empty;

            try
            {
                X509Certificate2Collection loadedCertificates = GetTrustedCertificates();
                HashSet<string> loadedThumbprints = BuildLoadedThumbprintSet(loadedCertificates);
                List<string> missingThumbprints = BuildMissingThumbprintList(loadedThumbprints);

                List<string> diagnosticLines = new List<string>();

                diagnosticLines.Add(
                    string.Format(
                        "WindowsStoreCertificateProvider: requested={0}, loaded={1}",
                        requiredThumbprints.Count,
                        loadedCertificates.Count));

                diagnosticLines.Add(
                    "Stores searched: " + BuildStoreSearchSummary());

                diagnosticLines.Add(
                    BuildMissingThumbprintsSummary(missingThumbprints));

                diagnostics = string.Join(System.Environment.NewLine, diagnosticLines);
            }
            catch (Exception exception)
            {
                diagnostics = "WindowsStoreCertificateProvider: ERROR - " + exception.Message;
            }

            return diagnostics;
        }

        private void AddMatchingCertificatesFromStore(
            X509Store store,
            HashSet<string> seenThumbprints,
            X509Certificate2Collection result)
        {
            // Skips certificates that have no thumbprint, are not in the required set, or were
            // already taken from an earlier store. Each match is added as a new X509Certificate2
            // object built from the store's certificate.
            X509Certificate2Enumerator certificateEnumerator = store.Certificates.GetEnumerator();

            while (certificateEnumerator.MoveNext())
            {
                X509Certificate2 certificate = certificateEnumerator.Current;
                string normalizedThumbprint = NormalizeThumbprint(certificate.Thumbprint);

                if (string.IsNullOrWhiteSpace(normalizedThumbprint))
                {
                    continue;
                }

                if (!requiredThumbprints.Contains(normalizedThumbprint))
                {
                    continue;
                }

                // The same logical certificate can exist in more than one store.
                // The runtime trust collection should contain it only once.
                if (!seenThumbprints.Add(normalizedThumbprint))
                {
                    continue;
                }

                result.Add(
                    new X509Certificate2(
                        (X509Certificate)certificate));
            }
        }

        /// <summary>
        /// Normalizes each thumbprint again so that the set compares in the same form as
        /// requiredThumbprints.
        /// </summary>
        private static HashSet<string> BuildLoadedThumbprintSet(
            X509Certificate2Collection loadedCertificates)
        {
            HashSet<string> result =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            X509Certificate2Enumerator lifetimeEnumerator = loadedCertificates.GetEnumerator();

            while (lifetimeEnumerator.MoveNext())
            {
                string normalizedThumbprint = NormalizeThumbprint(lifetimeEnumerator.Current.Thumbprint);

                if (!string.IsNullOrWhiteSpace(normalizedThumbprint))
                {
                    result.Add(normalizedThumbprint);
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the required thumbprints that are absent from the loaded set, sorted so that the
        /// diagnostic text comes out in the same order on every call.
        /// </summary>
        private List<string> BuildMissingThumbprintList(
            HashSet<string> loadedThumbprints)
        {
            List<string> missingThumbprints = new List<string>();

            foreach (string requiredThumbprint in requiredThumbprints)
            {
                if (!loadedThumbprints.Contains(requiredThumbprint))
                {
                    missingThumbprints.Add(requiredThumbprint);
                }
            }

            missingThumbprints.Sort(StringComparer.OrdinalIgnoreCase);

            return missingThumbprints;
        }

        /// <summary>
        /// Pairs each location with the same list of store names and joins the pairs with commas,
        /// giving LocalMachine\Root+CertificateAuthority, CurrentUser\Root+CertificateAuthority.
        /// </summary>
        private static string BuildStoreSearchSummary()
        {
            string storeSearchSummary = string.Empty;

            foreach (StoreLocation storeLocation in CandidateLocations)
            {
                string storeNameSummary = BuildStoreNameSummary();
                string locationSummary = string.Format("{0}\\{1}", storeLocation, storeNameSummary);

                if (string.IsNullOrEmpty(storeSearchSummary))
                {
                    storeSearchSummary = locationSummary;
                }
                else
                {
                    storeSearchSummary = storeSearchSummary + ", " + locationSummary;
                }
            }

            return storeSearchSummary;
        }

        private static string BuildStoreNameSummary()
        {
            string storeNameSummary = string.Empty;

            foreach (StoreName storeName in CandidateStores)
            {
                if (string.IsNullOrEmpty(storeNameSummary))
                {
                    storeNameSummary = storeName.ToString();
                }
                else
                {
                    storeNameSummary = string.Format("{0}+{1}", storeNameSummary, storeName);
                }
            }

            return storeNameSummary;
        }

        /// <summary>
        /// An empty list gives the literal word none instead of an empty string.
        /// </summary>
        private static string BuildMissingThumbprintsSummary(List<string> missingThumbprints)
        {
            string summary = "Missing thumbprints: none";

            if (missingThumbprints.Count > 0)
            {
                summary = "Missing thumbprints: " + string.Join(", ", missingThumbprints);
            }

            return summary;
        }

        /// <summary>
        /// Removes whitespace and colons and uppercases the rest, so "ab:cd ef" becomes ABCDEF.
        /// Other characters are kept as they are, and null or blank input gives an empty string.
        /// </summary>
        private static string NormalizeThumbprint(string thumbprint)
        {
            string normalizedThumbprint = string.Empty;

            if (!string.IsNullOrWhiteSpace(thumbprint))
            {
                List<char> characters = new List<char>();

                foreach (char character in thumbprint)
                {
                    if (char.IsWhiteSpace(character) || character == ':')
                    {
                        continue;
                    }

                    characters.Add(character);
                }

                normalizedThumbprint = new string(characters.ToArray()).ToUpperInvariant();
            }

            return normalizedThumbprint;
        }
    }
}
