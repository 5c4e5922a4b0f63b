// Stand-in for SysadminsLV.PKI.Cryptography.Pkcs.PkcsSignerInfo (third-party PKI library, not
// served on NuGet): one CMS SignerInfo decoded with BouncyCastle; finds the signer's certificate
// among the given ones by its SignerIdentifier (issuer and serial number, or subject key id).
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace SysadminsLV.PKI.Cryptography.Pkcs
{
    public class PkcsSignerInfo
    {
        public PkcsSignerInfo(byte[] rawData, X509Certificate2Collection certificates)
        {
            SignerInfo signerInfo = SignerInfo.GetInstance(Asn1Object.FromByteArray(rawData));
            this.RawData = rawData;
            this.HashAlgorithm = new AlgorithmIdentifier(signerInfo.DigestAlgorithm.GetEncoded(Asn1Encodable.Der));
            this.EncryptedHashAlgorithm = new AlgorithmIdentifier(signerInfo.SignatureAlgorithm.GetEncoded(Asn1Encodable.Der));
            this.EncryptedHash = signerInfo.Signature.GetOctets();
            this.AuthenticatedAttributes = new X509AttributeCollection(signerInfo.SignedAttrs);
            this.UnauthenticatedAttributes = new X509AttributeCollection(signerInfo.UnsignedAttrs);
            this.Certificate = certificates?.Cast<X509Certificate2>().FirstOrDefault(c => IsSigner(signerInfo.SignerID, new X509CertificateParser().ReadCertificate(c.RawData)));
        }

        public byte[] RawData { get; }

        public X509Certificate2 Certificate { get; }

        public AlgorithmIdentifier HashAlgorithm { get; }

        public AlgorithmIdentifier EncryptedHashAlgorithm { get; }

        public byte[] EncryptedHash { get; }

        public X509AttributeCollection AuthenticatedAttributes { get; }

        public X509AttributeCollection UnauthenticatedAttributes { get; }

        private static bool IsSigner(SignerIdentifier signerId, Org.BouncyCastle.X509.X509Certificate certificate)
        {
            if (signerId.IsTagged)
            {
                byte[] keyId = Asn1OctetString.GetInstance((Asn1TaggedObject)signerId.ID, false).GetOctets();
                Asn1OctetString extension = certificate.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
                return extension != null && keyId.SequenceEqual(SubjectKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension)).GetKeyIdentifier());
            }
            IssuerAndSerialNumber issuerAndSerial = IssuerAndSerialNumber.GetInstance(signerId.ID);
            return issuerAndSerial.Issuer.Equivalent(certificate.IssuerDN) && issuerAndSerial.SerialNumber.Value.Equals(certificate.SerialNumber);
        }
    }
}
