// Stand-in for SysadminsLV.Asn1Parser.Asn1Reader (third-party ASN.1 library, not served on NuGet).
// Walks a DER buffer TLV by TLV: it starts on the first TLV; MoveNext descends into a constructed
// TLV or goes to the next one in document order; MoveNextCurrentLevel goes to the next sibling.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace SysadminsLV.Asn1Parser
{
    public class Asn1Reader
    {
        private readonly byte[] rawData;
        private readonly Stack<int> parentEnds = new Stack<int>();
        private int offset;
        private int payloadStart;
        private int payloadLength;

        public Asn1Reader(byte[] rawData)
        {
            this.rawData = rawData;
            this.Decode(0);
        }

        public byte Tag { get; private set; }

        private int End => this.payloadStart + this.payloadLength;

        public bool MoveNext()
        {
            int next = this.End;
            if ((this.Tag & 0x20) != 0 && this.payloadLength > 0)
            {
                this.parentEnds.Push(this.End);
                next = this.payloadStart;
            }
            while (this.parentEnds.Count > 0 && next >= this.parentEnds.Peek())
            {
                this.parentEnds.Pop();
            }
            if (next >= this.rawData.Length)
            {
                return false;
            }
            this.Decode(next);
            return true;
        }

        /// <summary>
        /// MoveNextCurrentLevel is private in this stub, unlike SysadminsLV.Asn1Parser, where it is
        /// public; outside this class it can only be reached through
        /// MoveNextCurrentLevelAndExpectTags.
        /// </summary>
        private bool MoveNextCurrentLevel()
        {
            int next = this.End;
            if ((this.parentEnds.Count > 0 && next >= this.parentEnds.Peek()) || next >= this.rawData.Length)
            {
                return false;
            }
            this.Decode(next);
            return true;
        }

        public void MoveNextAndExpectTags(params byte[] expectedTags)
        {
            Expect(this.MoveNext(), expectedTags);
        }

        public void MoveNextCurrentLevelAndExpectTags(params byte[] expectedTags)
        {
            Expect(this.MoveNextCurrentLevel(), expectedTags);
        }

        public byte[] GetTagRawData()
        {
            return this.rawData.Skip(this.offset).Take(this.End - this.offset).ToArray();
        }

        public byte[] GetPayload()
        {
            return this.rawData.Skip(this.payloadStart).Take(this.payloadLength).ToArray();
        }

        private void Expect(bool moved, byte[] expectedTags)
        {
            if (!moved || !expectedTags.Contains(this.Tag))
            {
                throw new CryptographicException("Invalid ASN.1 data: expected tag " + string.Join(" or ", expectedTags) + (moved ? ", found " + this.Tag : ", found the end"));
            }
        }

        private void Decode(int position)
        {
            int count = position + 2 <= this.rawData.Length && this.rawData[position + 1] > 0x80 ? this.rawData[position + 1] & 0x7F : 0;
            if (position + 2 + count > this.rawData.Length || this.rawData[position + 1] == 0x80 || count > 3)
            {
                throw new CryptographicException("Invalid ASN.1 data: truncated, indefinite or oversized length");
            }
            int length = count == 0 ? this.rawData[position + 1] : 0;
            int start = position + 2;
            for (int i = 0; i < count; i++)
            {
                length = (length << 8) | this.rawData[start++];
            }
            if (start + length > this.rawData.Length)
            {
                throw new CryptographicException("Invalid ASN.1 data: length exceeds the buffer");
            }
            this.offset = position;
            this.Tag = this.rawData[position];
            this.payloadStart = start;
            this.payloadLength = length;
        }
    }
}
