// Stand-in for SysadminsLV.Asn1Parser.Universal.Asn1ObjectIdentifier (third-party ASN.1 library,
// not served on NuGet): decodes the OBJECT IDENTIFIER the reader stands on, with BouncyCastle.
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;

namespace SysadminsLV.Asn1Parser.Universal
{
    public class Asn1ObjectIdentifier
    {
        public Asn1ObjectIdentifier(Asn1Reader asn)
        {
            this.Value = new Oid(DerObjectIdentifier.GetInstance(Asn1Object.FromByteArray(asn.GetTagRawData())).Id);
        }

        public Oid Value { get; }
    }
}
