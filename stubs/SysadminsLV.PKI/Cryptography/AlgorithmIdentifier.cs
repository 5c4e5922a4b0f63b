// Stand-in for SysadminsLV.PKI.Cryptography.AlgorithmIdentifier (third-party PKI library, not
// served on NuGet): an AlgorithmIdentifier TLV decoded with BouncyCastle.
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;

namespace SysadminsLV.PKI.Cryptography
{
    public class AlgorithmIdentifier
    {
        public AlgorithmIdentifier(byte[] rawData)
        {
            this.RawData = rawData;
            this.AlgorithmId = new Oid(Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier.GetInstance(Asn1Object.FromByteArray(rawData)).Algorithm.Id);
        }

        public Oid AlgorithmId { get; }

        public byte[] RawData { get; }
    }
}
