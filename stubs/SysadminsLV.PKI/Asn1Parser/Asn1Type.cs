// Stand-in for SysadminsLV.Asn1Parser.Asn1Type (third-party ASN.1 library, not served on NuGet):
// the universal tag the caller compares with.
namespace SysadminsLV.Asn1Parser
{
    public enum Asn1Type : byte
    {
        OCTET_STRING = 4
    }
}
