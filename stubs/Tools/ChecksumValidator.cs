// Stand-in for the maker's binary validation tool (Tools.BinaryValidation.ChecksumValidator), which
// 018 uses to check its help file before opening it. It hashes the file with SHA-256 (lower-case
// hex) and looks the hash up in the list it is given: null when the file is missing, false when
// the hash is not listed, true when it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Tools.BinaryValidation
{
    public class ChecksumValidator
    {
        public bool? ValidateChecksum(string fileName, IEnumerable<string> possibleHashKeys)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            using (var stream = File.OpenRead(fileName))
            using (var sha256 = SHA256.Create())
            {
                string hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                return possibleHashKeys != null && possibleHashKeys.Any(key => string.Equals(key, hash, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
