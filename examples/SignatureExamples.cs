using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.Zallanex.Crypto;
using Org.Zallanex.FWLib;
using RENLAVO.CertificateManager;
using RENLAVO.CertificateManager.PersistenceManagement;

namespace Examples
{
    /// <summary>
    /// 001 firmware signature checks and 023 package text signing.
    /// </summary>
    internal static class SignatureExamples
    {
        /// <summary>fwcheck &lt;master.cer&gt; &lt;rbc&gt; &lt;cms&gt; [&lt;data&gt;|-] [&lt;tsa-root.cer&gt;]: validates a DER CMS (attached, or detached over the data file), checking timestamp tokens against the given root.</summary>
        public static int FwCheck(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: fwcheck <master.cer> <rbc> <cms.der> [<data>|-] [<tsa-root.cer>]");
                return 2;
            }
            FirmwareChecker checker = new FirmwareChecker(new X509Certificate2(args[0]), int.Parse(args[1]), ChainVerificationPolicy.None);
            if (args.Length > 4)
            {
                checker.TimestampCA = new X509Certificate2(args[4]);
            }
            int result = 0;
            try
            {
                byte[] cms = File.ReadAllBytes(args[2]);
                if (args.Length > 3 && args[3] != "-")
                {
                    using (FileStream data = File.OpenRead(args[3]))
                    {
                        checker.ValidateFirmware(cms, data, InputDataType.Data);
                    }
                }
                else
                {
                    checker.ValidateFirmware(cms, null, InputDataType.EnvelopedData);
                }
                Console.WriteLine("accepted");
            }
            catch (Exception e)
            {
                Console.WriteLine("rejected: " + e.GetType().Name + ": " + e.Message);
                result = 1;
            }
            Console.WriteLine("master: " + checker.MasterCertificate?.Subject);
            Console.WriteLine("rollback counter: " + checker.RollBackCounter);
            return result;
        }

        /// <summary>fwcerts &lt;cms&gt;: lists the subjects of the certificates in a DER CMS.</summary>
        public static int FwCerts(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: fwcerts <cms.der>");
                return 2;
            }
            foreach (X509Certificate2 certificate in FirmwareChecker.ExtractCertificateFromCMS(File.ReadAllBytes(args[0])))
            {
                Console.WriteLine(certificate.Subject);
            }
            return 0;
        }

        /// <summary>fwsig &lt;signer.cer&gt; &lt;hash-hex&gt; &lt;sig-file&gt;: verifies a raw signature over a hash (SHA-1/256/384/512 by its length).</summary>
        public static int FwSig(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: fwsig <signer.cer> <hash-hex> <sig-file>");
                return 2;
            }
            byte[] hash = Program.Hex(args[1]);
            HashAlgorithmName name = hash.Length == 20 ? HashAlgorithmName.SHA1 : hash.Length == 48 ? HashAlgorithmName.SHA384 : hash.Length == 64 ? HashAlgorithmName.SHA512 : HashAlgorithmName.SHA256;
            try
            {
                new FirmwareBinarySignatureChecker(new X509Certificate2(args[0])).ValidateHash(hash, File.ReadAllBytes(args[2]), name, RSASignaturePadding.Pkcs1);
                Console.WriteLine("valid");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("invalid: " + e.GetType().Name + ": " + e.Message);
                return 1;
            }
        }

        /// <summary>psx-sign &lt;keydir&gt; &lt;textfile&gt;: prints the Base64 signature of the text.</summary>
        public static int PsxSign(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: psx-sign <keydir> <textfile>");
                return 2;
            }
            string signature = WithKeyFrom(args[0], psx => psx.SignPackageFile(File.ReadAllText(args[1])));
            Console.WriteLine(signature ?? "(no signature)");
            return signature == null ? 1 : 0;
        }

        /// <summary>psx-verify &lt;keydir&gt; &lt;textfile&gt; &lt;signature&gt;: prints whether the Base64 signature matches the text.</summary>
        public static int PsxVerify(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: psx-verify <keydir> <textfile> <signature>");
                return 2;
            }
            bool verified = WithKeyFrom(args[0], psx => psx.VerifyPackageFile(File.ReadAllText(args[1]), args[2]));
            Console.WriteLine("verified: " + verified);
            return verified ? 0 : 1;
        }

        // 023 reads its key store from its own assembly's folder. Like the installing host, this
        // places the key file kept in keydir there for the run, and removes it afterwards.
        private static T WithKeyFrom<T>(string keyDirectory, Func<ValidatePsxPackageFile, T> use)
        {
            string installed = Path.Combine(Path.GetDirectoryName(typeof(ValidatePsxPackageFile).Assembly.Location), CertificatePersistenceManager.EssentialKeyFileName);
            string kept = Path.Combine(keyDirectory, CertificatePersistenceManager.EssentialKeyFileName);
            try
            {
                if (File.Exists(kept))
                {
                    File.Copy(kept, installed, true);
                }
                return use(new ValidatePsxPackageFile());
            }
            finally
            {
                File.Delete(installed);
            }
        }
    }
}
