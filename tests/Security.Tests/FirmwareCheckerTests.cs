/*
 * Builds a throwaway PKI with BouncyCastle and drives FirmwareChecker through CMS SignedData
 * packages made from it. FirmwarePki, shared as a class fixture, creates all keys and certificates
 * once. Sign wraps the 3000-byte test firmware, attached or detached, and Timestamp adds a TSA
 * token to the first signer. Each test constructs a checker from a provisioned master certificate
 * and a stored roll-back counter, calls ValidateFirmware, and then checks the counter, the master
 * certificate or the exception message. The tests expect a rejected package to leave the counter
 * unchanged and most accepted ones to set it to the signer's serialNumber, 7.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Org.Zallanex.Crypto;
using Org.Zallanex.FWLib;
using Xunit;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
    /// <summary>
    /// A test PKI made with BouncyCastle: EC P-256 and RSA-2048 masters, signers whose subject
    /// carries serialNumber=7, a CA and an intermediate under the EC master, a re-signed EC master,
    /// a TSA root and a TSA with the timestamping EKU.
    /// </summary>
    public sealed class FirmwarePki
    {
        /// <summary>
        /// A private key and the certificate for its public half; X2 builds a new X509Certificate2
        /// from the DER encoding on each read.
        /// </summary>
        public sealed class Party
        {
            public AsymmetricKeyParameter Key;
            public BcCertificate Cert;
            public X509Certificate2 X2 => new X509Certificate2(this.Cert.GetEncoded());
        }

        private static readonly SecureRandom Random = new SecureRandom();
        /// <summary>
        /// Captured once, so every validity window below is measured from the same instant.
        /// </summary>
        private static readonly DateTime Now = DateTime.UtcNow;
        /// <summary>
        /// Incremented per certificate, so each certificate this instance makes gets its own
        /// serial: 1, 2, 3 and so on.
        /// </summary>
        private long serial;

        public readonly Party EcMaster, RsaMaster, EcSigner, RsaSigner, NewCa, Intermediate, IntermediateSigner, ExpiredSigner, TsaRoot, Tsa;
        public readonly BcCertificate ResignedEcMaster;

        /// <summary>
        /// Order matters: each Issue call reads its issuer's Cert, so an issuer has to exist first.
        /// ExpiredSigner is valid from ten to five days ago. ResignedEcMaster repeats EcMaster's
        /// subject and public key, signed again with EcMaster's key and valid from yesterday.
        /// </summary>
        public FirmwarePki()
        {
            EcMaster = Root("O=Test, CN=EC master", Ec());
            RsaMaster = Root("O=Test, CN=RSA master", Rsa());
            EcSigner = Issue(EcMaster, "O=Test, CN=EC signer, SERIALNUMBER=7", Ec(), false);
            RsaSigner = Issue(RsaMaster, "O=Test, CN=RSA signer, SERIALNUMBER=7", Rsa(), false);
            NewCa = Issue(EcMaster, "O=Test, CN=EC master 2", Ec(), true);
            Intermediate = Issue(EcMaster, "O=Test, CN=Intermediate", Ec(), true);
            IntermediateSigner = Issue(Intermediate, "O=Test, CN=Far signer, SERIALNUMBER=7", Ec(), false);
            ExpiredSigner = Issue(EcMaster, "O=Test, CN=Old signer, SERIALNUMBER=7", Ec(), false, Now.AddDays(-10), Now.AddDays(-5));
            ResignedEcMaster = Make(EcMaster.Cert.SubjectDN.ToString(), EcMaster.Cert.GetPublicKey(), EcMaster, true, Now.AddDays(-1), Now.AddYears(2), null);
            TsaRoot = Root("O=Test, CN=TSA root", Ec());
            Tsa = Issue(TsaRoot, "O=Test, CN=TSA", Ec(), false, Now.AddDays(-30), Now.AddDays(30), KeyPurposeID.id_kp_timeStamping);
        }

        private static AsymmetricCipherKeyPair Ec()
        {
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Org.BouncyCastle.Asn1.Sec.SecObjectIdentifiers.SecP256r1, Random));
            return generator.GenerateKeyPair();
        }

        private static AsymmetricCipherKeyPair Rsa()
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 2048));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Picks the signature algorithm from the key type; any key that is not an EC private key
        /// is treated as RSA.
        /// </summary>
        public static string Algorithm(AsymmetricKeyParameter key) => key is ECPrivateKeyParameters ? "SHA256WITHECDSA" : "SHA256WITHRSA";

        /// <summary>
        /// Self-signed. self is created before its certificate because Make signs with issuer.Key,
        /// and the subject is passed as issuerName because self.Cert is still null at that point.
        /// </summary>
        private Party Root(string subject, AsymmetricCipherKeyPair pair)
        {
            Party self = new Party { Key = pair.Private };
            self.Cert = Make(subject, pair.Public, self, true, Now.AddDays(-30), Now.AddYears(1), null, subject);
            return self;
        }

        /// <summary>
        /// Without dates the certificate is valid from thirty days ago to thirty days ahead.
        /// </summary>
        private Party Issue(Party issuer, string subject, AsymmetricCipherKeyPair pair, bool ca, DateTime? from = null, DateTime? to = null, KeyPurposeID eku = null)
        {
            return new Party { Key = pair.Private, Cert = Make(subject, pair.Public, issuer, ca, from ?? Now.AddDays(-30), to ?? Now.AddDays(30), eku) };
        }

        /// <summary>
        /// Both extensions are marked critical. Basic constraints say whether the certificate may
        /// act as a CA, and the EKU is added only when one is given.
        /// </summary>
        private BcCertificate Make(string subject, AsymmetricKeyParameter publicKey, Party issuer, bool ca, DateTime from, DateTime to, KeyPurposeID eku, string issuerName = null)
        {
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(++serial));
            generator.SetIssuerDN(new X509Name(issuerName ?? issuer.Cert.SubjectDN.ToString()));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetNotBefore(from);
            generator.SetNotAfter(to);
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            if (eku != null)
            {
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(eku));
            }
            return generator.Generate(new Asn1SignatureFactory(Algorithm(issuer.Key), issuer.Key));
        }

        /// <summary>Signs data as CMS SignedData, attached or detached, embedding the signer and the extra certificates.</summary>
        public static CmsSignedData Sign(Party signer, byte[] data, bool attach, params BcCertificate[] extra)
        {
            // The signer's certificate is always embedded; extra adds further certificates, such
            // as an intermediate or a new master, to the same store.
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder().Build(new Asn1SignatureFactory(Algorithm(signer.Key), signer.Key), signer.Cert));
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { signer.Cert }.Concat(extra).ToList()));
            // attach puts the firmware inside the CMS; otherwise the content is left out and has
            // to be supplied alongside.
            return generator.Generate(new CmsProcessableByteArray(data), attach);
        }

        /// <summary>Adds an RFC 3161 timestamp token over the signature value, with the given genTime.</summary>
        public CmsSignedData Timestamp(CmsSignedData cms, DateTime genTime)
        {
            // The timestamp covers only the first signer.
            SignerInformation signer = cms.GetSignerInfos().GetSigners().First();
            TimeStampRequestGenerator requestGenerator = new TimeStampRequestGenerator();
            requestGenerator.SetCertReq(true);
            // The imprint is the SHA-256 of the signature value, not of the firmware; SetCertReq
            // asks for the TSA certificate to be included in the token.
            TimeStampRequest request = requestGenerator.Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA256", signer.GetSignature()));
            TimeStampTokenGenerator generator = new TimeStampTokenGenerator(Tsa.Key, Tsa.Cert, TspAlgorithms.Sha256, "1.2.3.4");
            generator.SetCertificates(CollectionUtilities.CreateStore(new List<BcCertificate> { Tsa.Cert }));
            // The token's genTime is the caller's date rather than the current time, which lets a
            // test backdate a signature.
            TimeStampToken token = generator.Generate(request, BigInteger.One, genTime);
            Org.BouncyCastle.Asn1.Cms.Attribute attribute = new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token.GetEncoded())));
            // The token becomes the signer's only unsigned attribute, and the signer set is
            // replaced with one holding the updated signer.
            signer = SignerInformation.ReplaceUnsignedAttributes(signer, new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(attribute)));
            return CmsSignedData.ReplaceSigners(cms, new SignerInformationStore(signer));
        }
    }

    /// <summary>
    /// The fixture is built once for the class, so all its tests share the generated keys.
    /// </summary>
    public class FirmwareCheckerTests : IClassFixture<FirmwarePki>
    {
        /// <summary>
        /// 3000 bytes of the pattern i*7, truncated to a byte.
        /// </summary>
        private static readonly byte[] Firmware = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        private readonly FirmwarePki pki;

        public FirmwareCheckerTests(FirmwarePki pki)
        {
            this.pki = pki;
        }

        /// <summary>
        /// Hash mode passes the SHA-256 of the firmware instead of the firmware. Enveloped mode
        /// passes no stream because the content is in the CMS. Otherwise the raw bytes are
        /// streamed.
        /// </summary>
        private static void Validate(FirmwareChecker checker, CmsSignedData cms, InputDataType type, byte[] data = null)
        {
            byte[] input = type == InputDataType.Hash ? SHA256.Create().ComputeHash(data ?? Firmware) : data ?? Firmware;
            using (MemoryStream stream = type == InputDataType.EnvelopedData ? null : new MemoryStream(input))
            {
                checker.ValidateFirmware(cms.GetEncoded(Asn1Encodable.Der), stream, type);
            }
        }

        /// <summary>
        /// Each combination of key type and input mode must be accepted and move the counter from 5
        /// to 7.
        /// </summary>
        [Theory]
        [InlineData(true, InputDataType.EnvelopedData)]
        [InlineData(false, InputDataType.Data)]
        [InlineData(true, InputDataType.Hash)]
        public void ValidateFirmware_AcceptsGoodPackage_AndRaisesCounter(bool ec, InputDataType type)
        {
            FirmwarePki.Party master = ec ? pki.EcMaster : pki.RsaMaster;
            FirmwareChecker checker = new FirmwareChecker(master.X2, 5, ChainVerificationPolicy.None);

            // The firmware is attached only in enveloped mode; Data and Hash get it through the
            // stream.
            Validate(checker, FirmwarePki.Sign(ec ? pki.EcSigner : pki.RsaSigner, Firmware, type == InputDataType.EnvelopedData), type);

            Assert.Equal(7, checker.RollBackCounter);
            // With no new master embedded, the provisioned one stays in place.
            Assert.Equal(master.X2.RawData, checker.MasterCertificate.RawData);
        }

        [Theory]
        [InlineData("data", "Message-digest attribute value doesn't match")]
        [InlineData("signature", "Invalid CMS signature")]
        [InlineData("short hash", "Size of the hash")]
        public void ValidateFirmware_RejectsTamperedInput(string tamper, string message)
        {
            FirmwareChecker checker = new FirmwareChecker(pki.EcMaster.X2, 5, ChainVerificationPolicy.None);
            CmsSignedData cms = FirmwarePki.Sign(pki.EcSigner, Firmware, false);
            byte[] encoded = cms.GetEncoded(Asn1Encodable.Der);
            byte[] data = (byte[])Firmware.Clone();
            InputDataType type = InputDataType.Data;
            if (tamper == "data")
            {
                // Flipping one bit in byte 100 of the detached content changes its digest.
                data[100] ^= 1;
            }
            else if (tamper == "signature")
            {
                // Changes the signature value (DER INTEGER payload) inside the SignerInfo.
                byte[] signature = cms.GetSignerInfos().GetSigners().First().GetSignature();
                // Finds the last place in the DER where the signature bytes appear, then flips the
                // low bit of their final byte.
                int at = Enumerable.Range(0, encoded.Length - signature.Length + 1).Last(i => encoded.Skip(i).Take(signature.Length).SequenceEqual(signature));
                encoded[at + signature.Length - 1] ^= 1;
            }
            else
            {
                // A 20-byte hash cannot be a SHA-256 digest, which is 32 bytes.
                data = data.Take(20).ToArray();
                type = InputDataType.Hash;
            }

            Exception e = Assert.ThrowsAny<Exception>(() => checker.ValidateFirmware(encoded, new MemoryStream(data), type));

            Assert.Contains(message, e.Message);
            Assert.True(e is CryptographicException || e is SecurityException);
            // No failure moves the counter.
            Assert.Equal(5, checker.RollBackCounter);
        }

        [Theory]
        [InlineData(false, "Certificate chain validation failed")]
        [InlineData(true, "Provisioned master PK != CMS master PK")]
        public void ValidateFirmware_RejectsSignerNotIssuedByMaster(bool underIntermediate, string message)
        {
            // Either an unrelated master is provisioned, or the signer sits under an intermediate CA.
            FirmwareChecker checker = new FirmwareChecker(underIntermediate ? pki.EcMaster.X2 : pki.RsaMaster.X2, 5, ChainVerificationPolicy.None);
            // In the RSA-provisioned case the EC signer's chain cannot reach the RSA master. The
            // intermediate case embeds the intermediate certificate next to the far signer.
            CmsSignedData cms = underIntermediate
                ? FirmwarePki.Sign(pki.IntermediateSigner, Firmware, true, pki.Intermediate.Cert)
                : FirmwarePki.Sign(pki.EcSigner, Firmware, true);

            SecurityException e = Assert.Throws<SecurityException>(() => Validate(checker, cms, InputDataType.EnvelopedData));

            Assert.Contains(message, e.Message);
            Assert.Equal(5, checker.RollBackCounter);
        }

        /// <summary>
        /// The signer's counter value is 7. A stored 8 is refused as a decrement and a stored 7 is
        /// accepted; -1 is accepted and the counter is left at -1.
        /// </summary>
        [Theory]
        [InlineData(8, false, 8)]
        [InlineData(7, true, 7)]
        [InlineData(-1, true, -1)]
        public void ValidateFirmware_AppliesRollBackCounter(int stored, bool accepted, int after)
        {
            FirmwareChecker checker = new FirmwareChecker(pki.EcMaster.X2, stored, ChainVerificationPolicy.None);
            CmsSignedData cms = FirmwarePki.Sign(pki.EcSigner, Firmware, true);

            Exception e = Record.Exception(() => Validate(checker, cms, InputDataType.EnvelopedData));

            Assert.Equal(accepted, e == null);
            // A refusal must come as a SecurityException with exactly that message.
            Assert.True(accepted || (e is SecurityException && e.Message == "Roll Back Counter decremented!"));
            Assert.Equal(after, checker.RollBackCounter);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ValidateFirmware_RotatesMaster(bool resigned)
        {
            // A CA issued by the master, or the master re-signed with its own key, is embedded in the CMS.
            FirmwareChecker checker = new FirmwareChecker(pki.EcMaster.X2, 5, ChainVerificationPolicy.None);
            // Either the CA issued by the master or the master re-signed by itself.
            BcCertificate embedded = resigned ? pki.ResignedEcMaster : pki.NewCa.Cert;

            Validate(checker, FirmwarePki.Sign(pki.EcSigner, Firmware, true, embedded), InputDataType.EnvelopedData);

            // After acceptance the embedded certificate replaces the provisioned master.
            Assert.Equal(embedded.GetEncoded(), checker.MasterCertificate.RawData);
        }

        [Fact]
        public void ValidateFirmware_ChecksChainAtTimestampGenTime()
        {
            // The signer expired five days ago; its token says it signed seven days ago.
            CmsSignedData cms = FirmwarePki.Sign(pki.ExpiredSigner, Firmware, true);
            // TimestampCA is the TSA's root, so the token's signer chains to it.
            FirmwareChecker checker = new FirmwareChecker(pki.EcMaster.X2, 5, ChainVerificationPolicy.None) { TimestampCA = pki.TsaRoot.X2 };

            // Without a token, the expired signer is rejected at the current time.
            Assert.Throws<SecurityException>(() => Validate(checker, cms, InputDataType.EnvelopedData));
            // The token dates the signature seven days ago, inside the signer's window of ten to
            // five days ago, so the same package then passes.
            Validate(checker, pki.Timestamp(cms, DateTime.UtcNow.AddDays(-7)), InputDataType.EnvelopedData);

            Assert.Equal(7, checker.RollBackCounter);
        }

        [Fact]
        public void ValidateFirmware_RejectsTimestampFromOtherTsaCa()
        {
            CmsSignedData cms = pki.Timestamp(FirmwarePki.Sign(pki.EcSigner, Firmware, true), DateTime.UtcNow);
            // The timestamp is checked against the EC master, which did not issue the TSA
            // certificate.
            FirmwareChecker checker = new FirmwareChecker(pki.EcMaster.X2, 5, ChainVerificationPolicy.None) { TimestampCA = pki.EcMaster.X2 };

            SecurityException e = Assert.Throws<SecurityException>(() => Validate(checker, cms, InputDataType.EnvelopedData));

            // The message names the TSA certificate's subject.
            Assert.Contains("CN=TSA", e.Message);
            Assert.Equal(5, checker.RollBackCounter);
        }

        [Fact]
        public void ExtractCertificateFromCMS_ListsEmbeddedCertificates()
        {
            byte[] cms = FirmwarePki.Sign(pki.EcSigner, Firmware, false, pki.NewCa.Cert).GetEncoded(Asn1Encodable.Der);

            // The store holds both the signer and the embedded CA. X509Certificate2.Subject lists
            // the name parts in reverse, and sorting makes the order stable.
            string[] subjects = FirmwareChecker.ExtractCertificateFromCMS(cms).Cast<X509Certificate2>().Select(c => c.Subject).OrderBy(s => s).ToArray();

            Assert.Equal(new[] { "CN=EC master 2, O=Test", "SERIALNUMBER=7, CN=EC signer, O=Test" }, subjects);
            // Bytes that are not a CMS structure throw CryptographicException.
            Assert.Throws<CryptographicException>(() => FirmwareChecker.ExtractCertificateFromCMS(new byte[] { 1, 2, 3 }));
        }

        [Theory]
        [InlineData(false, "Invalid CMS Content Info")]
        [InlineData(true, "CMS content not supported")]
        public void ValidateFirmware_RejectsWhatIsNotSignedData(bool dataContentInfo, string message)
        {
            // A ContentInfo of type Data is well formed but is not SignedData, while the three
            // arbitrary bytes do not parse at all.
            byte[] cms = dataContentInfo
                ? new Org.BouncyCastle.Asn1.Cms.ContentInfo(CmsObjectIdentifiers.Data, new DerOctetString(Firmware)).GetEncoded(Asn1Encodable.Der)
                : new byte[] { 1, 2, 3 };
            FirmwareChecker checker = new FirmwareChecker(pki.EcMaster.X2, 5, ChainVerificationPolicy.None);

            // No stream is given because the type is EnvelopedData.
            CryptographicException e = Assert.Throws<CryptographicException>(() => checker.ValidateFirmware(cms, null, InputDataType.EnvelopedData));

            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void ValidateHash_ChecksRsaSignatureOverHash()
        {
            // The signature covers the raw firmware bytes, while ValidateHash is given only their
            // SHA-256.
            ISigner signer = SignerUtilities.GetSigner("SHA256WITHRSA");
            signer.Init(true, pki.RsaSigner.Key);
            signer.BlockUpdate(Firmware, 0, Firmware.Length);
            byte[] signature = signer.GenerateSignature();
            byte[] hash = SHA256.Create().ComputeHash(Firmware);
            FirmwareBinarySignatureChecker checker = new FirmwareBinarySignatureChecker(pki.RsaSigner.X2);

            checker.ValidateHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Changing one bit of the hash must make the same signature fail.
            hash[0] ^= 1;
            SecurityException e = Assert.Throws<SecurityException>(() => checker.ValidateHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

            Assert.Equal("Invalid signature", e.Message);
        }
    }
}
