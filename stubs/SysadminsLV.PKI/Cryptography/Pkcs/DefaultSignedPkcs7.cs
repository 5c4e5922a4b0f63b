// Stand-in for SysadminsLV.PKI.Cryptography.Pkcs.DefaultSignedPkcs7 (third-party PKI library, not
// served on NuGet): a CMS SignedData ContentInfo (RFC 5652) decoded with BouncyCastle into its
// encapsulated content type and content, its certificates and its SignerInfos. It verifies nothing.
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

namespace SysadminsLV.PKI.Cryptography.Pkcs
{
    public class DefaultSignedPkcs7
    {
        public DefaultSignedPkcs7(byte[] rawData)
        {
            ContentInfo contentInfo = ContentInfo.GetInstance(Asn1Object.FromByteArray(rawData));
            if (!CmsObjectIdentifiers.SignedData.Equals(contentInfo.ContentType))
            {
                throw new CryptographicException("ContentInfo is not a SignedData");
            }
            SignedData signedData = SignedData.GetInstance(contentInfo.Content);
            this.ContentType = new Oid(signedData.EncapContentInfo.ContentType.Id);
            this.Content = (signedData.EncapContentInfo.Content as Asn1OctetString)?.GetOctets();
            this.Certificates = new X509Certificate2Collection();
            if (signedData.Certificates != null)
            {
                // CertificateChoices: only plain X.509 certificates (a SEQUENCE) are kept.
                foreach (Asn1Encodable certificate in signedData.Certificates.Cast<Asn1Encodable>().Where(c => c.ToAsn1Object() is Asn1Sequence))
                {
                    this.Certificates.Add(new X509Certificate2(certificate.GetEncoded(Asn1Encodable.Der)));
                }
            }
            this.SignerInfos = signedData.SignerInfos.Cast<Asn1Encodable>().Select(s => new PkcsSignerInfo(s.GetEncoded(Asn1Encodable.Der), this.Certificates)).ToArray();
        }

        public Oid ContentType { get; }

        public byte[] Content { get; }

        public X509Certificate2Collection Certificates { get; }

        public PkcsSignerInfo[] SignerInfos { get; }
    }
}
