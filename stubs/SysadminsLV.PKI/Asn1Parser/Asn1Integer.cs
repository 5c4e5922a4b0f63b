// Stand-in for SysadminsLV.Asn1Parser.Universal.Asn1Integer (third-party ASN.1 library, not served
// on NuGet): decodes the INTEGER the reader stands on, with BouncyCastle.
using System.Linq;
using System.Numerics;
using Org.BouncyCastle.Asn1;

namespace SysadminsLV.Asn1Parser.Universal
{
    public class Asn1Integer
    {
        public Asn1Integer(Asn1Reader asn)
        {
            byte[] bigEndian = DerInteger.GetInstance(Asn1Object.FromByteArray(asn.GetTagRawData())).Value.ToByteArray();
            this.Value = new BigInteger(bigEndian.Reverse().ToArray());
        }

        public BigInteger Value { get; }
    }
}
