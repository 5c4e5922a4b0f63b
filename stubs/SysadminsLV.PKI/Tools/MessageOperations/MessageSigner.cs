// Stand-in for SysadminsLV.PKI.Tools.MessageOperations.MessageSigner (third-party PKI library, not
// served on NuGet; the real one verifies through Windows CNG): verifies an RSA (PKCS#1 v1.5 or PSS)
// or ECDSA (DER) signature over a message with the certificate's public key, on BouncyCastle, since
// Mono has no ECDSA.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Operators.Utilities;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SysadminsLV.PKI.Tools.MessageOperations
{
    public class MessageSigner
    {
        private readonly AsymmetricKeyParameter publicKey;
        private int pssSaltLength = -1;

        public MessageSigner(X509Certificate2 certificate)
        {
            this.publicKey = new X509CertificateParser().ReadCertificate(certificate.RawData).GetPublicKey();
        }

        /// <summary>The digest algorithm of the signature.</summary>
        public Oid HashingAlgorithm { get; set; }

        /// <summary>Takes the digest algorithm (and the PSS salt length) from a signature AlgorithmIdentifier TLV.</summary>
        public void getConfiguration(byte[] signatureAlgorithm)
        {
            Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier algorithm = Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier.GetInstance(Asn1Object.FromByteArray(signatureAlgorithm));
            Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digest = DefaultDigestAlgorithmFinder.Instance.Find(algorithm);
            if (digest == null)
            {
                throw new CryptographicException("Unsupported signature algorithm " + algorithm.Algorithm.Id);
            }
            this.HashingAlgorithm = new Oid(digest.Algorithm.Id);
            if (PkcsObjectIdentifiers.IdRsassaPss.Equals(algorithm.Algorithm))
            {
                this.pssSaltLength = RsassaPssParameters.GetInstance(algorithm.Parameters).SaltLength.IntValueExact;
            }
        }

        public bool VerifyData(byte[] message, byte[] signature)
        {
            IDigest digest = DigestUtilities.GetDigest(this.HashingAlgorithm.Value);
            ISigner verifier;
            if (this.publicKey is ECPublicKeyParameters)
            {
                verifier = new DsaDigestSigner(new ECDsaSigner(), digest);
            }
            else if (this.pssSaltLength >= 0)
            {
                verifier = new PssSigner(new RsaBlindedEngine(), digest, this.pssSaltLength);
            }
            else
            {
                verifier = new RsaDigestSigner(digest);
            }
            verifier.Init(false, this.publicKey);
            verifier.BlockUpdate(message, 0, message.Length);
            return verifier.VerifySignature(signature);
        }
    }
}
