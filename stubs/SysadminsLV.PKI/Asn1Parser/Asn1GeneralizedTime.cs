// Stand-in for SysadminsLV.Asn1Parser.Universal.Asn1GeneralizedTime (third-party ASN.1 library,
// not served on NuGet): decodes the GeneralizedTime the reader stands on, with BouncyCastle, as UTC.
using System;
using Org.BouncyCastle.Asn1;

namespace SysadminsLV.Asn1Parser.Universal
{
    public class Asn1GeneralizedTime
    {
        public Asn1GeneralizedTime(Asn1Reader asn)
        {
            DateTime time = Org.BouncyCastle.Asn1.Asn1GeneralizedTime.GetInstance(Asn1Object.FromByteArray(asn.GetTagRawData())).ToDateTime();
            this.Value = time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();
        }

        public DateTime Value { get; }
    }
}
