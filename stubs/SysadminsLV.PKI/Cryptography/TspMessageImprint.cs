// Stand-in for SysadminsLV.PKI.Cryptography.TspMessageImprint (third-party PKI library, not served
// on NuGet): the RFC 3161 MessageImprint (hash algorithm and hashed message) decoded with
// BouncyCastle.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;

namespace SysadminsLV.PKI.Cryptography
{
    public class TspMessageImprint
    {
        public TspMessageImprint(byte[] rawData)
        {
            MessageImprint imprint = MessageImprint.GetInstance(Asn1Object.FromByteArray(rawData));
            this.AlgorithmIdentifier = new AlgorithmIdentifier(imprint.HashAlgorithm.GetEncoded(Asn1Encodable.Der));
            this.MessageHash = imprint.GetHashedMessage();
        }

        public AlgorithmIdentifier AlgorithmIdentifier { get; }

        public byte[] MessageHash { get; }
    }
}
