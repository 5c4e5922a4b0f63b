using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SoMoveFlexNetWrapper.Services.Packaging
{
    /// <summary>
    /// Stream-based utilities for in-memory ZIP manipulation.
    /// All operations are memory-safe - no disk I/O or filesystem paths.
    /// </summary>
    internal static class StreamBasedZipHelper
    {
        /// <summary>
        /// Finds a ZIP entry by name (case-insensitive comparison).
        /// Returns null if not found.
        /// </summary>
        public static ZipArchiveEntry? FindEntryCaseInsensitive(ZipArchive archive, params string[] names)
        {
            // Names are tried in the order given. The first name with any match wins, even if a
            // later name also matches. An exception gives null, the same as not found.
            ZipArchiveEntry? result = null;

            try
            {
                foreach (string name in names)
                {
                    if (result != null)
                    {
                        break;
                    }

                    // If several entries differ only in case, the first one in archive order is
                    // returned.
                    var found = archive.Entries.FirstOrDefault(
                        e => e.FullName.Equals(name, StringComparison.OrdinalIgnoreCase));

                    if (found != null)
                    {
                        result = found;
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Checks if an entry matches the target config path (case-insensitive).
        /// </summary>
        public static bool IsConfigEntry(ZipArchiveEntry entry, string targetConfigPath)
        {
            bool result = false;

            try
            {
                result = entry.FullName.Equals(targetConfigPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads all bytes from a ZIP entry into a byte array.
        /// </summary>
        public static byte[] ReadEntryBytes(ZipArchiveEntry entry)
        {
            byte[] bytes = Array.Empty<byte>();

            try
            {
                using (Stream stream = entry.Open())
                {
                    // The buffer is sized from the declared Length. Extra data is cut off, a short
                    // stream leaves trailing zeros, and a size too large for an array throws and
                    // yields an empty result.
                    bytes = new byte[entry.Length];
                    int totalRead = 0;
                    int bytesRead = 0;

                    // Once the buffer is full the requested count is 0, so Read returns 0 and the
                    // loop ends.
                    while ((bytesRead = stream.Read(bytes, totalRead, bytes.Length - totalRead)) > 0)
                    {
                        totalRead += bytesRead;
                    }
                }
            }
            catch (Exception)
            {
                // The caller cannot tell a failed read from a zero-length entry. Both give an
                // empty array.
                bytes = Array.Empty<byte>();
            }

            return bytes;
        }

        /// <summary>
        /// Copies a single entry from source archive to destination archive in memory.
        /// </summary>
        public static void CopyEntry(ZipArchive sourceArchive, ZipArchive destinationArchive, ZipArchiveEntry sourceEntry)
        {
            try
            {
                // Entries stored with zero compressed length, such as folder entries, are written
                // uncompressed. All others are recompressed, so the output bytes differ from the
                // source.
                var compressionLevel = sourceEntry.CompressedLength > 0
                    ? CompressionLevel.Optimal
                    : CompressionLevel.NoCompression;

                var destinationEntry = destinationArchive.CreateEntry(sourceEntry.FullName, compressionLevel);

                using (var sourceStream = sourceEntry.Open())
                using (var destinationStream = destinationEntry.Open())
                {
                    sourceStream.CopyTo(destinationStream);
                }
            }
            catch (Exception)
            {
                // Copy failures propagate so the caller does not produce a partial archive
                throw;
            }
        }

        /// <summary>
        /// Writes raw bytes to a new ZIP entry in destination archive.
        /// </summary>
        public static void WriteEntry(ZipArchive destinationArchive, string entryPath, byte[] contentBytes, CompressionLevel compressionLevel = CompressionLevel.Optimal)
        {
            try
            {
                // Delete existing entry except in Create mode, which does not support entry lookup.
                if (destinationArchive.Mode != ZipArchiveMode.Create)
                {
                    var existingEntry = destinationArchive.GetEntry(entryPath);
                    if (existingEntry != null)
                    {
                        existingEntry.Delete();
                    }
                }

                // In Create mode existing names cannot be checked, so each path must be written
                // only once.
                var newEntry = destinationArchive.CreateEntry(entryPath, compressionLevel);

                using (var stream = newEntry.Open())
                {
                    stream.Write(contentBytes, 0, contentBytes.Length);
                }
            }
            catch (Exception)
            {
                // Write operation is best-effort; continue
            }
        }

        /// <summary>
        /// Resolves the actual path of an entry in a ZIP archive.
        /// Handles TERA_Interface/ root prefix normalization.
        /// </summary>
        public static string ResolveEntryPathInZip(ZipArchive zip, string path)
        {
            string resolvedPath = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // Backslashes become "/" and leading slashes are removed:
                    // "\TERA_Interface\PUBLIC\X" becomes "TERA_Interface/PUBLIC/X".
                    string normalized = path.Replace('\\', '/').TrimStart('/');
                    string normalizedWithoutRoot = RemoveKnownRootPrefix(normalized);
                    var candidates = BuildEntryPathCandidates(normalized, normalizedWithoutRoot);

                    // The first candidate that exists wins, and the entry's actual casing is
                    // returned.
                    foreach (string candidate in candidates)
                    {
                        if (string.IsNullOrWhiteSpace(resolvedPath))
                        {
                            var existing = zip.Entries.FirstOrDefault(
                                e => e.FullName.Equals(candidate, StringComparison.OrdinalIgnoreCase));

                            if (existing != null)
                            {
                                resolvedPath = existing.FullName;
                            }
                        }
                    }

                    // A path is still returned when nothing matched. It names no entry, so
                    // IsConfigEntry matches nothing and no entry is replaced.
                    if (string.IsNullOrWhiteSpace(resolvedPath))
                    {
                        // Default to TERA_Interface/ prefix if not found
                        if (HasKnownRootFolder(zip))
                        {
                            resolvedPath = "TERA_Interface/" + normalizedWithoutRoot;
                        }
                        else
                        {
                            resolvedPath = normalizedWithoutRoot;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Also empty for blank input, which matches no entry.
                resolvedPath = string.Empty;
            }

            return resolvedPath;
        }

        /// <summary>
        /// Processes a nested TeSys_Interface.zip by creating an updated zip in memory.
        /// </summary>
        public static byte[] ProcessNestedPayloadZip(
            ZipArchiveEntry payloadZipEntry,
            string targetConfigPath,
            byte[] configBytes)
        {
            byte[] resultBytes = Array.Empty<byte>();

            try
            {
                using (var updatedMemoryStream = new MemoryStream())
                {
                    // leaveOpen keeps the memory stream alive after the Create-mode archive is
                    // disposed. Disposal writes the central directory, so ToArray must run after
                    // this block.
                    using (Stream sourcePayloadStream = payloadZipEntry.Open())
                    using (var sourcePayloadZip = new ZipArchive(sourcePayloadStream, ZipArchiveMode.Read))
                    using (var updatedPayloadZip = new ZipArchive(updatedMemoryStream, ZipArchiveMode.Create, leaveOpen: true))
                    {
                        string resolvedConfigPath = ResolveEntryPathInZip(sourcePayloadZip, targetConfigPath);

                        foreach (var entry in sourcePayloadZip.Entries)
                        {
                            if (IsConfigEntry(entry, resolvedConfigPath))
                            {
                                // Replace config entry with new XML from memory
                                WriteEntry(updatedPayloadZip, entry.FullName, configBytes);
                            }
                            else
                            {
                                // Copy all other entries unchanged
                                CopyEntry(sourcePayloadZip, updatedPayloadZip, entry);
                            }
                        }
                    }

                    resultBytes = updatedMemoryStream.ToArray();
                }
            }
            catch (Exception)
            {
                // Any failure returns an empty array instead of a partial archive.
                resultBytes = Array.Empty<byte>();
            }

            return resultBytes;
        }

        /// <summary>
        /// Processes a legacy ZIP (direct config update without outer signature envelope).
        /// </summary>
        public static byte[] ProcessLegacyZip(
            ZipArchive sourceZip,
            string targetConfigPath,
            byte[] configBytes,
            byte[]? credentialBytes = null,
            string? credentialPath = null)
        {
            byte[] resultBytes = Array.Empty<byte>();

            try
            {
                using (var updatedMemoryStream = new MemoryStream())
                {
                    using (var updatedZip = new ZipArchive(updatedMemoryStream, ZipArchiveMode.Create, leaveOpen: true))
                    {
                        string resolvedConfigPath = ResolveEntryPathInZip(sourceZip, targetConfigPath);
                        // A null or empty credential path resolves to null, so no credential entry
                        // is replaced.
                        string? resolvedCredentialPath = ResolveOptionalCredentialPath(sourceZip, credentialPath);

                        foreach (var entry in sourceZip.Entries)
                        {
                            // The config test comes first, so if both paths resolve to the same
                            // entry it receives the config bytes.
                            if (IsConfigEntry(entry, resolvedConfigPath))
                            {
                                // Replace config entry with new XML from memory
                                WriteEntry(updatedZip, entry.FullName, configBytes);
                            }
                            else if (ShouldReplaceCredentialEntry(entry, resolvedCredentialPath, credentialBytes))
                            {
                                // Replace credential entry if provided
                                WriteEntry(updatedZip, entry.FullName, credentialBytes!);
                            }
                            else
                            {
                                // Copy all other entries unchanged
                                CopyEntry(sourceZip, updatedZip, entry);
                            }
                        }
                    }

                    resultBytes = updatedMemoryStream.ToArray();
                }
            }
            catch (Exception)
            {
                resultBytes = Array.Empty<byte>();
            }

            return resultBytes;
        }

        /// <summary>
        /// Strips known root folder prefixes from a normalized path.
        /// </summary>
        private static string RemoveKnownRootPrefix(string normalizedPath)
        {
            string result = normalizedPath;

            // Strips one leading root folder in any casing: "tera_interface/PUBLIC/X" becomes
            // "PUBLIC/X".
            if (result.StartsWith("TERA_Interface/", StringComparison.OrdinalIgnoreCase))
            {
                result = result.Substring("TERA_Interface/".Length);
            }
            else if (result.StartsWith("Tera_Interface/", StringComparison.OrdinalIgnoreCase))
            {
                result = result.Substring("Tera_Interface/".Length);
            }

            return result;
        }

        /// <summary>
        /// Builds a list of candidate entry paths to search for.
        /// </summary>
        private static List<string> BuildEntryPathCandidates(string normalized, string normalizedWithoutRoot)
        {
            // Order is the input, then without the root, then each root spelling. Blanks and
            // case-insensitive duplicates are dropped: "PUBLIC/X" yields "PUBLIC/X" and
            // "TERA_Interface/PUBLIC/X" only.
            return new[]
            {
                normalized,
                normalizedWithoutRoot,
                "TERA_Interface/" + normalizedWithoutRoot,
                "Tera_Interface/" + normalizedWithoutRoot
            }.Where(candidate => !string.IsNullOrWhiteSpace(candidate))
             .Distinct(StringComparer.OrdinalIgnoreCase)
             .ToList();
        }

        /// <summary>
        /// Checks if the ZIP contains known root folder entries.
        /// </summary>
        private static bool HasKnownRootFolder(ZipArchive zip)
        {
            return zip.Entries.Any(
                e => e.FullName.StartsWith("TERA_Interface/", StringComparison.OrdinalIgnoreCase) ||
                     e.FullName.StartsWith("Tera_Interface/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Resolves an optional credential path if provided.
        /// </summary>
        private static string? ResolveOptionalCredentialPath(ZipArchive sourceZip, string? credentialPath)
        {
            string? resolvedPath = null;

            if (!string.IsNullOrEmpty(credentialPath))
            {
                resolvedPath = ResolveEntryPathInZip(sourceZip, credentialPath);
            }

            return resolvedPath;
        }

        /// <summary>
        /// Checks if a credential entry should be replaced with new bytes.
        /// </summary>
        private static bool ShouldReplaceCredentialEntry(ZipArchiveEntry entry, string? resolvedCredentialPath, byte[]? credentialBytes)
        {
            bool shouldReplace = false;

            // Null or empty credential bytes leave the credential entry copied unchanged.
            if (!string.IsNullOrEmpty(resolvedCredentialPath) && credentialBytes != null && credentialBytes.Length > 0)
            {
                shouldReplace = IsConfigEntry(entry, resolvedCredentialPath);
            }

            return shouldReplace;
        }
    }
}
