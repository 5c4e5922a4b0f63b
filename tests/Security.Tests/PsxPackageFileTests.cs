/*
 * Checks signing and verifying of package text with an RSA key that the validator reads from a
 * file when it is built. Each test writes or leaves out that file, then builds one or more
 * validators. Dispose deletes the file after every test, so the next test starts with no key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using RENLAVO.CertificateManager;
using RENLAVO.CertificateManager.PersistenceManagement;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 023 reads its key from the store in its own assembly's folder; each test places the key file
    /// there (as the installing host would) and removes it afterwards.
    /// </summary>
    public class PsxPackageFileTests : IDisposable
    {
        private const string Package = "package: demo\r\nversion: 1.2\r\n";
        private readonly string keyFile = Path.Combine(Path.GetDirectoryName(typeof(ValidatePsxPackageFile).Assembly.Location), CertificatePersistenceManager.EssentialKeyFileName);

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, as in the null case below.
            File.Delete(keyFile);
        }

        [Fact]
        public void SignPackageFile_SignatureVerifiesOnlyForSameText()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                // ToXmlString(true) includes the private parameters, which signing needs.
                File.WriteAllText(keyFile, rsa.ToXmlString(true));
            }
            ValidatePsxPackageFile psx = new ValidatePsxPackageFile();

            string signature = psx.SignPackageFile(Package);

            // A second instance verifies the first one's signature because both load the same key
            // file.
            Assert.True(new ValidatePsxPackageFile().VerifyPackageFile(Package, signature));
            Assert.False(psx.VerifyPackageFile(Package.Replace("1.2", "1.3"), signature));
            // Text that is not Base64 yields false rather than an exception.
            Assert.False(psx.VerifyPackageFile(Package, "not base64"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not key xml <")]
        public void Constructor_WithoutUsableKey_LeavesNoKey(string keyText)
        {
            // With null no file is written, so the constructor finds none; the previous test's
            // Dispose has removed any earlier one.
            if (keyText != null)
            {
                File.WriteAllText(keyFile, keyText);
            }

            ValidatePsxPackageFile psx = new ValidatePsxPackageFile();

            Assert.Null(psx.SignPackageFile(Package));
            // 2048 / 8 = 256 bytes is the signature length for a 2048-bit key, so this check does
            // not depend on the signature being too short.
            Assert.False(psx.VerifyPackageFile(Package, Convert.ToBase64String(new byte[256])));
        }
    }
}
