// Stand-in for Org.Zallanex.Crypto.ECDSALib (the maker's crypto library): converts a DER ECDSA
// signature, SEQUENCE { r INTEGER, s INTEGER }, to the raw r||s form, each half left-padded to the
// coordinate length. A size of 0 takes the smallest of the P-256, P-384 and P-521 lengths (32, 48,
// 66 bytes) that holds both integers.
using System;
using System.Linq;
using Org.BouncyCastle.Asn1;

namespace Org.Zallanex.Crypto
{
    public static class ECDSALib
    {
        public static byte[] SignatureDerToRaw(int size, byte[] derSignature)
        {
            Asn1Sequence sequence = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(derSignature));
            byte[] r = DerInteger.GetInstance(sequence[0]).Value.ToByteArrayUnsigned();
            byte[] s = DerInteger.GetInstance(sequence[1]).Value.ToByteArrayUnsigned();
            if (size == 0)
            {
                int longest = Math.Max(r.Length, s.Length);
                size = new[] { 32, 48, 66 }.FirstOrDefault(n => n >= longest);
                size = size == 0 ? longest : size;
            }
            byte[] raw = new byte[2 * size];
            Buffer.BlockCopy(r, 0, raw, size - r.Length, r.Length);
            Buffer.BlockCopy(s, 0, raw, 2 * size - s.Length, s.Length);
            return raw;
        }
    }
}
