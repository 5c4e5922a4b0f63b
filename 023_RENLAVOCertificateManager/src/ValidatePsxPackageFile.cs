using RENLAVO.CertificateManager.PersistenceManagement;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Reflection;

namespace RENLAVO.CertificateManager
{
    /* Validate the signature in the inventory package file using a key associated with the certificate.
     */
    [ComVisible(true)]
    public class ValidatePsxPackageFile
    {
        private string _KeyXml;                                                         // Key as an xml string
        private RSA _Key;                                                               // Key as an RSA object
        private readonly RSACryptoServiceProvider _RsaAlg = new RSACryptoServiceProvider(2048);
        protected string _Identifier = string.Empty;

        public ValidatePsxPackageFile()
        {
            Initialize();
        }

        private void Initialize()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _Identifier = "21110004418B7C6-43F5-43C0-ADDE-487ABB480025";
            _KeyXml = DecryptEssentialsKey(directory);
            // When the key cannot be loaded, _Key stays null, so signing always returns null and
            // verifying always returns false.
            if (!string.IsNullOrEmpty(_KeyXml))
            {
                // This replaces the 2048-bit key generated at construction with the stored one,
                // and _Key then refers to the same object. Key text that is not valid key XML
                // leaves no key.
                try
                {
                    _RsaAlg.FromXmlString(_KeyXml);
                    _Key = _RsaAlg;
                }
                catch (Exception) { }
            }
        }

        private string DecryptEssentialsKey(string certPath)
        {
            string result = string.Empty;
            try
            {
                CertificatePersistenceManager manager = new CertificatePersistenceManager();
                if (Convert.ToBoolean(manager.Initialize(_Identifier, certPath)))
                {
                    byte[] bytes = manager.DecryptDTMEssentialKey(certPath, _Identifier);
                    if (bytes != null)
                    {
                        // The decrypted key is the RSA key as XML text, so it is decoded as UTF-8.
                        return result = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception) { }
            return result;
        }

        /*  Create a signature for a specified content string.
         *  The content must be in UTF8 format
         *  [In]  content - content for which a signature is generated
         *  [Out] signature - signature 
         */
        public string SignPackageFile(string content)
        {
            if (string.IsNullOrEmpty(content) || _Key == null) return null;
            try
            {
                // Convert to array to byte[] to match calculate signature
                byte[] bytesToSign = Encoding.UTF8.GetBytes(content);

                // Compute hash for signature.
                using (SHA256 alg = SHA256.Create())
                {
                    // Signer and verifier both hash the UTF-8 bytes of the string, so any
                    // difference in the text, including line endings, fails verification.
                    byte[] hash = alg.ComputeHash(bytesToSign);
                    RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(_Key);
                    // The name must match the SHA-256 hash above, because it is encoded into the
                    // PKCS#1 v1.5 padding. Signing needs the private part of the key, and without
                    // it CreateSignature throws.
                    formatter.SetHashAlgorithm("SHA256");
                    // Create a signature for HashValue and return it.
                    return Convert.ToBase64String(formatter.CreateSignature(hash));
                }
            }
            catch (Exception)
            {
                // Errors come back as null rather than exceptions, so COM and .NET callers must
                // check for null.
                return null;
            }
        }

        // Verify a signature for the content.
        public bool VerifyPackageFile(string content, string signatureText)
        {
            // Empty content is never signed or verified, so an empty string always yields false
            // here.
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(signatureText) || _Key == null) return false;
            try
            {
                // Convert signature from string to byte array
                byte[] signature = Convert.FromBase64String(signatureText);

                // Convert to array to byte[] to match CalculateSignature
                byte[] bytesToSign = Encoding.UTF8.GetBytes(content); 

                // Compute hash for signature.
                using (SHA256 alg = SHA256.Create())
                {
                    byte[] hash = alg.ComputeHash(bytesToSign);
                    RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(_Key);
                    deformatter.SetHashAlgorithm("SHA256");
                    // Verify the signature and return the result.
                    return deformatter.VerifySignature(hash, signature);
                }
            }
            catch (Exception)
            {
                // A signature that is not valid Base64 ends here and counts as not verified.
                return false;
            }
        }
    }
}
