// Stand-in for SysadminsLV.Asn1Parser.Asn1Utils (third-party ASN.1 library, not served on NuGet):
// decodes an OBJECT IDENTIFIER TLV.
using System.Security.Cryptography;
using SysadminsLV.Asn1Parser.Universal;

namespace SysadminsLV.Asn1Parser
{
    public static class Asn1Utils
    {
        public static Oid DecodeObjectIdentifier(byte[] rawData)
        {
            return new Asn1ObjectIdentifier(new Asn1Reader(rawData)).Value;
        }
    }
}
