// Stand-in for the maker's protected key and certificate store (RENLAVO.CertificateManager.
// PersistenceManagement), used by 008 and 023. The real store decrypts protected files; this
// stand-in decrypts nothing. It serves key and certificate files that a try or a test keeps
// unprotected under the folder it is initialised with, and answers 0 or null when they are
// absent:
//   DecryptDTMEssentialKey(folder, identifier) reads <folder>/dtm_essential_key.xml (RSA key XML);
//   DecryptCertificateFile(name or path, flag) reads that file, a bare name under the folder.
using System.IO;

namespace RENLAVO.CertificateManager.PersistenceManagement
{
    public interface ICertificatePersistenceManager
    {
        byte[] DecryptCertificateFile(string fileName, bool flag);
    }

    public class CertificatePersistenceManager : ICertificatePersistenceManager
    {
        public const string EssentialKeyFileName = "dtm_essential_key.xml";

        private string basePath;

        /// <summary>Returns 1 when the folder exists, else 0.</summary>
        public uint Initialize(string identifier, string basePath)
        {
            this.basePath = basePath;
            return Directory.Exists(basePath) ? 1u : 0u;
        }

        public byte[] DecryptDTMEssentialKey(string certPath, string identifier) =>
            ReadFile(Path.Combine(certPath, EssentialKeyFileName));

        public byte[] DecryptCertificateFile(string fileName, bool flag) =>
            ReadFile(Path.IsPathRooted(fileName) || basePath == null ? fileName : Path.Combine(basePath, fileName));

        private static byte[] ReadFile(string path) => File.Exists(path) ? File.ReadAllBytes(path) : null;
    }
}
