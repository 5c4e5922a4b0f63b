/*
 * Holds four secret values that are decrypted once, at construction, from a protected store file,
 * and serves them by id until disposal. The constructor checks the base directory and the file
 * name, has CertificatePersistenceManager decrypt the file, and parses the plaintext as XML. The
 * XML must be a credentials root with version 1 and exactly four credential children: three base64
 * identities and one utf8 hashing key. If any step fails, the store stays empty and unavailable,
 * because nothing after the constructor loads values again. Parsed values live in valuesById under
 * syncRoot and are handed out as copies, and discarded buffers are zeroed with Array.Clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using RENLAVO.CertificateManager.PersistenceManagement;

using SoMoveFlexNetWrapper.Contracts.Provisioning;

namespace SoMoveFlexNetWrapper.Services.Provisioning
{
    public sealed class CertificateManagerDataStore : ISecureDataStore, IDisposable
    {
        /// <summary>
        /// Required extension of the store file name, compared ignoring case. store.bcert and
        /// STORE.BCERT both pass, while store.xml is refused before any file access.
        /// </summary>
        private const string ProtectedDataStoreExtension = ".bcert";

        /// <summary>
        /// Names used in the decrypted XML, matched ordinally so their case must be exact; only the
        /// encoding values are compared ignoring case, in ParseElementValue. A valid document is a
        /// credentials element with version="1" that holds credential elements, each with an id and
        /// an encoding attribute and text content.
        /// </summary>
        private const string CredentialsElementName = "credentials";
        private const string CredentialElementName = "credential";
        private const string VersionAttributeName = "version";
        private const string SupportedStoreVersion = "1";
        private const string IdAttributeName = "id";
        private const string EncodingAttributeName = "encoding";
        private const string Base64EncodingName = "base64";
        private const string Utf8EncodingName = "utf8";

        /// <summary>
        /// Exact counts: the root carries only the version attribute, each credential carries only
        /// id and encoding, and the document holds exactly four credentials, one per supported id.
        /// </summary>
        private const int ExpectedRootAttributeCount = 1;
        private const int ExpectedCredentialAttributeCount = 2;
        private const int ExpectedCredentialCount = 4;

        /// <summary>
        /// syncRoot guards valuesById, isAvailable and isDisposed for GetValue, IsAvailable and
        /// Dispose. The constructor fills them without the lock because it never hands the object
        /// out before it returns.
        /// </summary>
        private readonly object syncRoot;
        /// <summary>
        /// Keys compare ignoring case, so a lookup for identity_prod finds IDENTITY_PROD. This
        /// dictionary owns its arrays and zeroes them whenever it is cleared.
        /// </summary>
        private readonly Dictionary<string, byte[]> valuesById;

        /// <summary>
        /// isAvailable becomes true only after a complete load. isDisposed never returns to false
        /// once set and overrides isAvailable.
        /// </summary>
        private bool isAvailable;
        private bool isDisposed;

        public CertificateManagerDataStore(
            string identifier,
            string basePath,
            string protectedDataStoreFileName)
        {
            syncRoot = new object();
            valuesById = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            isAvailable = false;
            isDisposed = false;

            // InitializeDataStore already catches its own failures, so this catch is a second
            // barrier. It keeps the rule that a constructed store is either fully loaded or empty
            // and unavailable, and that construction does not throw from initialization.
            try
            {
                InitializeDataStore(identifier, basePath, protectedDataStoreFileName);
            }
            catch (Exception)
            {
                ClearStoredValues();
                isAvailable = false;
            }
        }

        public bool IsAvailable
        {
            get
            {
                bool available = false;

                try
                {
                    // Read under the lock so that a concurrent Dispose is seen consistently. A
                    // disposed store reports false even if loading had succeeded.
                    lock (syncRoot)
                    {
                        available = !isDisposed && isAvailable;
                    }
                }
                catch (Exception)
                {
                    available = false;
                }

                return available;
            }
        }

        public byte[] GetValue(string dataId)
        {
            byte[] value = Array.Empty<byte>();

            try
            {
                lock (syncRoot)
                {
                    // Blank ids short-circuit to an empty result. The id is trimmed before lookup,
                    // so " HASHING_KEY " matches HASHING_KEY.
                    if (!isDisposed && isAvailable && !string.IsNullOrWhiteSpace(dataId))
                    {
                        byte[] storedValue = null;

                        if (valuesById.TryGetValue(dataId.Trim(), out storedValue) &&
                            storedValue != null &&
                            storedValue.Length > 0)
                        {
                            // Returns a copy, so a caller may zero its array, as
                            // CertificateManagerPrivateKeyProvider does, without wiping the stored
                            // value. Unknown ids, a disposed store or a failed load all yield an
                            // empty array, never null.
                            value = CreateDefensiveCopy(storedValue);
                        }
                    }
                }
            }
            catch (Exception)
            {
                value = Array.Empty<byte>();
            }

            return value;
        }

        public void Dispose()
        {
            try
            {
                lock (syncRoot)
                {
                    // Only the first call has an effect. It zeroes every stored array before
                    // dropping it; afterwards GetValue returns empty and IsAvailable returns
                    // false.
                    if (!isDisposed)
                    {
                        ClearStoredValues();
                        isAvailable = false;
                        isDisposed = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void InitializeDataStore(
            string identifier,
            string basePath,
            string protectedDataStoreFileName)
        {
            // Declared outside the try so that the finally block can zero the plaintext on every
            // path. Parsed values are new arrays produced by base64 or UTF-8 conversion, so wiping
            // this buffer leaves them intact.
            byte[] decryptedStoreBytes = Array.Empty<byte>();

            try
            {
                // The base path must resolve to an existing directory. Otherwise an empty string
                // comes back and nothing is loaded.
                string normalizedBasePath = NormalizeBasePath(basePath);

                if (!string.IsNullOrWhiteSpace(identifier) &&
                    !string.IsNullOrWhiteSpace(normalizedBasePath) &&
                    IsValidProtectedDataStoreFileName(protectedDataStoreFileName))
                {
                    // Builds the full path and refuses any result outside the base directory. An
                    // empty result or a missing file leaves the store unavailable without raising
                    // an error.
                    string protectedStorePath =
                        BuildProtectedStorePath(normalizedBasePath, protectedDataStoreFileName);

                    if (!string.IsNullOrWhiteSpace(protectedStorePath) &&
                        File.Exists(protectedStorePath))
                    {
                        CertificatePersistenceManager persistenceManager =
                            new CertificatePersistenceManager();

                        // Receives the trimmed identifier and the normalized full base path, not
                        // the caller's raw strings.
                        uint initializeResult =
                            persistenceManager.Initialize(
                                identifier.Trim(),
                                normalizedBasePath);

                        // A nonzero result is treated as successful initialization; a result of
                        // zero skips decryption and leaves the store unavailable.
                        if (initializeResult != 0)
                        {
                            // A null or empty result from decryption counts as failure, in the
                            // check below.
                            decryptedStoreBytes =
                                persistenceManager.DecryptCertificateFile(
                                    protectedStorePath,
                                    true);

                            if (decryptedStoreBytes != null &&
                                decryptedStoreBytes.Length > 0 &&
                                TryLoadValues(decryptedStoreBytes))
                            {
                                // Set only after TryLoadValues has already moved all four values
                                // into valuesById.
                                isAvailable = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                ClearStoredValues();
                isAvailable = false;
            }
            finally
            {
                ClearSensitiveBytes(decryptedStoreBytes);
            }
        }

        /// <summary>
        /// Parses into a local dictionary and moves it into valuesById only if every check passes.
        /// A partly valid document therefore never replaces the stored values or mixes with them.
        /// </summary>
        private bool TryLoadValues(byte[] decryptedStoreBytes)
        {
            bool loaded = false;
            Dictionary<string, byte[]> parsedValues =
                new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

            try
            {
                if (decryptedStoreBytes != null && decryptedStoreBytes.Length > 0)
                {
                    // DTDs are prohibited and no resolver is set, so the document cannot pull in
                    // external entities. A DOCTYPE makes the reader throw, which lands in the
                    // catch below.
                    XmlReaderSettings xmlReaderSettings = CreateSecureXmlReaderSettings();

                    // The MemoryStream reads the decrypted buffer in place and cannot write to it.
                    using (MemoryStream memoryStream =
                        new MemoryStream(decryptedStoreBytes, false))
                    using (XmlReader xmlReader =
                        XmlReader.Create(memoryStream, xmlReaderSettings))
                    {
                        XDocument document =
                            XDocument.Load(
                                xmlReader,
                                LoadOptions.None);

                        XElement root = document.Root;

                        if (IsValidRootElement(root))
                        {
                            // Loading the elements already needs four children that are each
                            // valid. The required-value check and the count check then confirm
                            // that those four are exactly the four distinct supported ids.
                            bool credentialElementsLoaded =
                                TryLoadCredentialElements(root, parsedValues);

                            bool hasAllRequiredValues =
                                HasAllRequiredValues(parsedValues);

                            bool expectedCredentialCountMatches =
                                parsedValues.Count == ExpectedCredentialCount;

                            if (credentialElementsLoaded &&
                                hasAllRequiredValues &&
                                expectedCredentialCountMatches)
                            {
                                // Ownership passes to valuesById here. ReplaceStoredValues empties
                                // parsedValues, so the finally block below has nothing left to
                                // zero.
                                ReplaceStoredValues(parsedValues);
                                loaded = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                loaded = false;
            }
            finally
            {
                // On any failure, the parsed arrays that never reached valuesById are zeroed.
                if (!loaded)
                {
                    ClearValues(parsedValues);
                }
            }

            return loaded;
        }

        /// <summary>
        /// Comments and whitespace-only text are dropped, so an element's value is only its text
        /// content.
        /// </summary>
        private static XmlReaderSettings CreateSecureXmlReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            settings.CloseInput = true;

            return settings;
        }

        /// <summary>
        /// The root must be named credentials, sit in no namespace, and have version as its only
        /// attribute, with the value "1". For example, version="2" or any extra attribute rejects
        /// the whole document.
        /// </summary>
        private static bool IsValidRootElement(XElement root)
        {
            bool valid = false;

            if (root != null)
            {
                bool hasCredentialsName =
                    string.Equals(
                        root.Name.LocalName,
                        CredentialsElementName,
                        StringComparison.Ordinal);

                bool hasNoNamespaceName =
                    string.IsNullOrEmpty(root.Name.NamespaceName);

                bool hasSupportedRootAttributes =
                    HasSupportedRootAttributes(root);

                bool hasSupportedVersion =
                    IsSupportedVersion(root);

                valid =
                    hasCredentialsName &&
                    hasNoNamespaceName &&
                    hasSupportedRootAttributes &&
                    hasSupportedVersion;
            }

            return valid;
        }

        /// <summary>
        /// Counts every attribute, including xmlns declarations, which LINQ to XML exposes as
        /// attributes. A root that declares a namespace therefore has two attributes and fails.
        /// </summary>
        private static bool HasSupportedRootAttributes(XElement root)
        {
            bool valid = false;

            if (root != null)
            {
                int attributeCount = 0;
                bool unsupportedAttributeFound = false;

                foreach (XAttribute attribute in root.Attributes())
                {
                    attributeCount++;

                    bool isVersionAttribute =
                        string.IsNullOrEmpty(attribute.Name.NamespaceName) &&
                        string.Equals(
                            attribute.Name.LocalName,
                            VersionAttributeName,
                            StringComparison.Ordinal);

                    if (!isVersionAttribute)
                    {
                        unsupportedAttributeFound = true;
                    }
                }

                valid =
                    !unsupportedAttributeFound &&
                    attributeCount == ExpectedRootAttributeCount;
            }

            return valid;
        }

        /// <summary>
        /// Compares the attribute text ordinally without trimming, so " 1" and "1.0" are both
        /// rejected.
        /// </summary>
        private static bool IsSupportedVersion(XElement root)
        {
            bool valid = false;

            if (root != null)
            {
                XAttribute versionAttribute =
                    root.Attribute(VersionAttributeName);

                valid =
                    versionAttribute != null &&
                    string.Equals(
                        versionAttribute.Value,
                        SupportedStoreVersion,
                        StringComparison.Ordinal);
            }

            return valid;
        }

        /// <summary>
        /// Every child element counts, including ones that fail. Five children fail even if four of
        /// them are valid, and a bad child does not stop the loop, but the result is still false.
        /// </summary>
        private static bool TryLoadCredentialElements(
            XElement root,
            Dictionary<string, byte[]> parsedValues)
        {
            bool loaded = false;

            try
            {
                if (root != null && parsedValues != null)
                {
                    bool everyCredentialElementWasValid = true;
                    int credentialElementCount = 0;

                    foreach (XElement element in root.Elements())
                    {
                        credentialElementCount++;

                        bool credentialElementWasLoaded =
                            TryLoadCredentialElement(element, parsedValues);

                        if (!credentialElementWasLoaded)
                        {
                            everyCredentialElementWasValid = false;
                        }
                    }

                    loaded =
                        everyCredentialElementWasValid &&
                        credentialElementCount == ExpectedCredentialCount;
                }
            }
            catch (Exception)
            {
                loaded = false;
            }

            return loaded;
        }

        /// <summary>
        /// Rejects the element if the id is unsupported or already present, if the encoding is
        /// blank, or if the value parses to nothing. The duplicate check ignores case, so
        /// IDENTITY_PROD and identity_prod collide.
        /// </summary>
        private static bool TryLoadCredentialElement(
            XElement element,
            Dictionary<string, byte[]> parsedValues)
        {
            bool loaded = false;
            byte[] parsedValue = Array.Empty<byte>();

            try
            {
                if (IsValidCredentialElement(element) && parsedValues != null)
                {
                    XAttribute idAttribute = element.Attribute(IdAttributeName);
                    XAttribute encodingAttribute = element.Attribute(EncodingAttributeName);

                    string dataId = idAttribute == null ? string.Empty : idAttribute.Value.Trim();
                    string encodingName =
                        encodingAttribute == null ? string.Empty : encodingAttribute.Value.Trim();

                    if (IsSupportedDataId(dataId) &&
                        !parsedValues.ContainsKey(dataId) &&
                        !string.IsNullOrWhiteSpace(encodingName))
                    {
                        parsedValue = ParseElementValue(dataId, encodingName, element.Value);

                        if (parsedValue != null && parsedValue.Length > 0)
                        {
                            parsedValues.Add(dataId, parsedValue);
                            // After Add, the dictionary owns the array, and resetting the local
                            // stops the finally block from wiping the stored bytes. If Add is
                            // skipped, the finally block zeroes the rejected value.
                            parsedValue = Array.Empty<byte>();
                            loaded = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                loaded = false;
            }
            finally
            {
                ClearSensitiveBytes(parsedValue);
            }

            return loaded;
        }

        /// <summary>
        /// A credential must be an unqualified credential element with exactly the id and encoding
        /// attributes and no child elements.
        /// </summary>
        private static bool IsValidCredentialElement(XElement element)
        {
            bool valid = false;

            if (element != null)
            {
                bool hasCredentialName =
                    string.Equals(
                        element.Name.LocalName,
                        CredentialElementName,
                        StringComparison.Ordinal);

                bool hasNoNamespaceName =
                    string.IsNullOrEmpty(element.Name.NamespaceName);

                bool hasSupportedCredentialAttributes =
                    HasSupportedCredentialAttributes(element);

                bool hasNoSubElements =
                    !element.HasElements;

                valid =
                    hasCredentialName &&
                    hasNoNamespaceName &&
                    hasSupportedCredentialAttributes &&
                    hasNoSubElements;
            }

            return valid;
        }

        /// <summary>
        /// id plus encoding gives a count of two and passes. A third attribute, or an id placed in
        /// a namespace, sets unsupportedAttributeFound and fails. Two unqualified id attributes
        /// cannot occur, because the XML reader rejects duplicate attribute names.
        /// </summary>
        private static bool HasSupportedCredentialAttributes(XElement element)
        {
            bool valid = false;

            if (element != null)
            {
                int attributeCount = 0;
                bool idAttributeFound = false;
                bool encodingAttributeFound = false;
                bool unsupportedAttributeFound = false;

                foreach (XAttribute attribute in element.Attributes())
                {
                    attributeCount++;

                    bool isUnqualifiedAttribute = string.IsNullOrEmpty(attribute.Name.NamespaceName);

                    bool isIdAttribute =
                        string.Equals(
                            attribute.Name.LocalName,
                            IdAttributeName,
                            StringComparison.Ordinal);

                    bool isEncodingAttribute =
                        string.Equals(
                            attribute.Name.LocalName,
                            EncodingAttributeName,
                            StringComparison.Ordinal);

                    bool isKnownAttribute =
                        isUnqualifiedAttribute &&
                        (isIdAttribute || isEncodingAttribute);

                    if (isIdAttribute && isUnqualifiedAttribute)
                    {
                        idAttributeFound = true;
                    }

                    if (isEncodingAttribute && isUnqualifiedAttribute)
                    {
                        encodingAttributeFound = true;
                    }

                    if (!isKnownAttribute)
                    {
                        unsupportedAttributeFound = true;
                    }
                }

                valid =
                    !unsupportedAttributeFound &&
                    idAttributeFound &&
                    encodingAttributeFound &&
                    attributeCount == ExpectedCredentialAttributeCount;
            }

            return valid;
        }

        /// <summary>
        /// Only two pairings produce bytes: an identity id with base64, decoded from the trimmed
        /// text, and HASHING_KEY with utf8, encoded as UTF-8. For example, base64 text AQID gives
        /// the bytes 01 02 03, and utf8 text abc gives 61 62 63. Any other pairing, blank text or
        /// invalid base64 returns an empty array, which the caller rejects.
        /// </summary>
        private static byte[] ParseElementValue(
            string dataId,
            string encodingName,
            string elementValue)
        {
            byte[] parsedValue = Array.Empty<byte>();

            try
            {
                bool identityDataId = IsIdentityDataId(dataId);
                bool hashingKeyDataId = string.Equals(dataId, "HASHING_KEY", StringComparison.OrdinalIgnoreCase);
                bool base64Encoding = string.Equals(encodingName, Base64EncodingName, StringComparison.OrdinalIgnoreCase);
                bool utf8Encoding = string.Equals(encodingName, Utf8EncodingName, StringComparison.OrdinalIgnoreCase);

                if (identityDataId && base64Encoding)
                {
                    string normalizedValue = elementValue == null ? string.Empty : elementValue.Trim();

                    if (!string.IsNullOrWhiteSpace(normalizedValue))
                    {
                        parsedValue = Convert.FromBase64String(normalizedValue);
                    }
                }
                else if (hashingKeyDataId && utf8Encoding)
                {
                    string normalizedValue = elementValue == null ? string.Empty : elementValue.Trim();

                    if (!string.IsNullOrWhiteSpace(normalizedValue))
                    {
                        parsedValue = Encoding.UTF8.GetBytes(normalizedValue);
                    }
                }
            }
            catch (Exception)
            {
                parsedValue = Array.Empty<byte>();
            }

            return parsedValue;
        }

        /// <summary>
        /// These four ids are the only keys that valuesById can ever hold.
        /// </summary>
        private static bool IsSupportedDataId(string dataId)
        {
            return IsIdentityDataId(dataId) ||
                   string.Equals(dataId, "HASHING_KEY", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsIdentityDataId(string dataId)
        {
            return string.Equals(
                       dataId,
                       "IDENTITY_PROD",
                       StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(
                       dataId,
                       "IDENTITY_UAT",
                       StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(
                       dataId,
                       "IDENTITY_PREPROD",
                       StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Together with the count check in TryLoadValues, this requires exactly these four keys,
        /// each holding at least one byte.
        /// </summary>
        private static bool HasAllRequiredValues(Dictionary<string, byte[]> parsedValues)
        {
            return HasValue(parsedValues, "IDENTITY_PROD") &&
                   HasValue(parsedValues, "IDENTITY_UAT") &&
                   HasValue(parsedValues, "IDENTITY_PREPROD") &&
                   HasValue(parsedValues, "HASHING_KEY");
        }

        private static bool HasValue(Dictionary<string, byte[]> parsedValues, string dataId)
        {
            bool hasValue = false;
            byte[] value = null;

            if (parsedValues != null &&
                parsedValues.TryGetValue(dataId, out value) &&
                value != null &&
                value.Length > 0)
            {
                hasValue = true;
            }

            return hasValue;
        }

        /// <summary>
        /// Zeroes and drops the current values before adding the new ones. The arrays are moved,
        /// not copied, and parsedValues is emptied so that only valuesById refers to them. A
        /// failure part-way empties valuesById entirely.
        /// </summary>
        private void ReplaceStoredValues(Dictionary<string, byte[]> parsedValues)
        {
            try
            {
                if (parsedValues != null)
                {
                    ClearStoredValues();

                    foreach (KeyValuePair<string, byte[]> pair in parsedValues)
                    {
                        valuesById.Add(pair.Key, pair.Value);
                    }

                    parsedValues.Clear();
                }
            }
            catch (Exception)
            {
                ClearStoredValues();
            }
        }

        /// <summary>
        /// Returns the absolute form of the trimmed path only when that directory exists. A
        /// relative path resolves against the process current directory, and invalid characters or
        /// a missing directory give an empty string.
        /// </summary>
        private static string NormalizeBasePath(string basePath)
        {
            string normalizedBasePath = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(basePath))
                {
                    string fullPath = Path.GetFullPath(basePath.Trim());

                    if (Directory.Exists(fullPath))
                    {
                        normalizedBasePath = fullPath;
                    }
                }
            }
            catch (Exception)
            {
                normalizedBasePath = string.Empty;
            }

            return normalizedBasePath;
        }

        /// <summary>
        /// Accepts only a bare file name ending in .bcert. For example, store.bcert passes;
        /// sub\store.bcert fails because GetFileName strips the folder and because it contains a
        /// separator; store.bcert.bak fails on its extension.
        /// </summary>
        private static bool IsValidProtectedDataStoreFileName(string fileName)
        {
            bool valid = false;

            try
            {
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    string normalizedFileName = fileName.Trim();
                    string fileNameOnly = Path.GetFileName(normalizedFileName);
                    string extension = Path.GetExtension(normalizedFileName);

                    bool isFileNameOnly =
                        string.Equals(
                            normalizedFileName,
                            fileNameOnly,
                            StringComparison.Ordinal);

                    bool hasExpectedExtension =
                        string.Equals(
                            extension,
                            ProtectedDataStoreExtension,
                            StringComparison.OrdinalIgnoreCase);

                    bool hasNoDirectorySeparator =
                        normalizedFileName.IndexOf(Path.DirectorySeparatorChar) < 0 &&
                        normalizedFileName.IndexOf(Path.AltDirectorySeparatorChar) < 0;

                    valid =
                        isFileNameOnly &&
                        hasExpectedExtension &&
                        hasNoDirectorySeparator;
                }
            }
            catch (Exception)
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Revalidates the name, resolves the combined path, and requires it to start with the base
        /// path plus a trailing separator. With base C:\data, C:\data\store.bcert is accepted and a
        /// path resolving into C:\data2 is not.
        /// </summary>
        private static string BuildProtectedStorePath(string basePath, string fileName)
        {
            string protectedStorePath = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(basePath) && IsValidProtectedDataStoreFileName(fileName))
                {
                    string normalizedBasePath = EnsureTrailingDirectorySeparator(Path.GetFullPath(basePath));
                    string combinedPath = Path.GetFullPath(Path.Combine(normalizedBasePath, fileName.Trim()));

                    if (combinedPath.StartsWith(normalizedBasePath, StringComparison.OrdinalIgnoreCase))
                    {
                        protectedStorePath = combinedPath;
                    }
                }
            }
            catch (Exception)
            {
                protectedStorePath = string.Empty;
            }

            return protectedStorePath;
        }

        /// <summary>
        /// Appends the primary separator unless the path already ends in either separator, so
        /// C:\data becomes C:\data\ and C:\ stays unchanged. Without it, the prefix check in
        /// BuildProtectedStorePath would also match sibling folders such as C:\data2.
        /// </summary>
        private static string EnsureTrailingDirectorySeparator(string path)
        {
            string normalizedPath = path ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(normalizedPath) &&
                !normalizedPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) &&
                !normalizedPath.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                normalizedPath = normalizedPath + Path.DirectorySeparatorChar;
            }

            return normalizedPath;
        }

        /// <summary>
        /// A null or empty source gives an empty array; otherwise the result is a new array of the
        /// same length that the caller owns.
        /// </summary>
        private static byte[] CreateDefensiveCopy(byte[] source)
        {
            byte[] copy = Array.Empty<byte>();

            try
            {
                if (source != null && source.Length > 0)
                {
                    copy = new byte[source.Length];
                    Buffer.BlockCopy(source, 0, copy, 0, source.Length);
                }
            }
            catch (Exception)
            {
                ClearSensitiveBytes(copy);
                copy = Array.Empty<byte>();
            }

            return copy;
        }

        private void ClearStoredValues()
        {
            ClearValues(valuesById);
        }

        /// <summary>
        /// Zeroes each value before clearing the dictionary, so the bytes do not linger in dropped
        /// arrays. Exceptions are swallowed so that cleanup never throws.
        /// </summary>
        private static void ClearValues(Dictionary<string, byte[]> values)
        {
            try
            {
                if (values != null)
                {
                    foreach (KeyValuePair<string, byte[]> pair in values)
                    {
                        ClearSensitiveBytes(pair.Value);
                    }

                    values.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Overwrites the array in place with zeros, and every holder of the same array sees the
        /// zeros. That is why stored values are only ever returned as copies.
        /// </summary>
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
