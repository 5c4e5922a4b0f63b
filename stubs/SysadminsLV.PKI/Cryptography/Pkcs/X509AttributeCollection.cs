// Stand-in for the attribute collection of SysadminsLV.PKI (third-party PKI library, not served on
// NuGet): the signed or unsigned attributes of a SignerInfo, each seen as its type and the TLV of
// its first value; Encode() gives them back as a SEQUENCE in their stored order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;

namespace SysadminsLV.PKI.Cryptography.Pkcs
{
    public class X509AttributeCollection : IEnumerable<AsnEncodedData>
    {
        private readonly Asn1Encodable[] attributes;

        internal X509AttributeCollection(Asn1Set attributes)
        {
            this.attributes = attributes?.Cast<Asn1Encodable>().ToArray() ?? new Asn1Encodable[0];
        }

        public byte[] Encode()
        {
            return new DerSequence(this.attributes).GetEncoded(Asn1Encodable.Der);
        }

        public IEnumerator<AsnEncodedData> GetEnumerator()
        {
            return this.attributes.Select(Org.BouncyCastle.Asn1.Cms.Attribute.GetInstance)
                .Select(a => new AsnEncodedData(new Oid(a.AttrType.Id), a.AttrValues[0].GetEncoded(Asn1Encodable.Der)))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
