/*
 * Checks an RFC 3161 time-stamp token that has already been validated as a CMS SignedData, and
 * returns its time. It walks the TSTInfo fields in order with an Asn1Reader. It requires the
 * message imprint to be the hash of the signer's signature value, and returns genTime converted to
 * local time for use as the chain validation date.
 */
using SysadminsLV.Asn1Parser;
using SysadminsLV.Asn1Parser.Universal;
using SysadminsLV.PKI.Cryptography;
using SysadminsLV.PKI.Cryptography.Pkcs;
using System;
using System.Security.Cryptography;
using System.Security;
using System.Linq;
using System.Numerics;

namespace Org.Zallanex.FWLib
{
    internal class RFC3161Checker
    {
        internal static DateTime ValidateTimeStamp(DefaultSignedPkcs7 cms, byte[]encryptedDigest)
        {
            // The token's encapsulated content type must be TSTInfo; any other SignedData content
            // is refused before parsing.
            if (!"1.2.840.113549.1.9.16.1.4".Equals(cms.ContentType.Value))
            {
                throw new SecurityException("Invalid timestamped CMS (Content is not a TSTInfo)");
            }

            // version
            Asn1Reader asn = new Asn1Reader(cms.Content);
            // Tag 2 is an ASN.1 INTEGER; the version is read but not checked.
            asn.MoveNextAndExpectTags(2);
            BigInteger version = new Asn1Integer(asn).Value;

            // id-ct-TSTInfo
            asn.MoveNextAndExpectTags(6);
            // Tag 6 is an OBJECT IDENTIFIER; its value is read but not compared to anything.
            string oid = new Asn1ObjectIdentifier(asn).Value.Value;

            // TSTInfo
            asn.MoveNextAndExpectTags(0x30);
            // GetTagRawData takes the whole SEQUENCE, so the imprint's algorithm and hash are
            // decoded together.
            TspMessageImprint mi = new TspMessageImprint(asn.GetTagRawData());

            // Check the hash
            byte[] hashToCompare = HashAlgorithm.Create(mi.AlgorithmIdentifier.AlgorithmId.FriendlyName).ComputeHash(encryptedDigest);
            if (!mi.MessageHash.SequenceEqual(hashToCompare))
            {
                throw new SecurityException("Invalid timestamped CMS (TST Hash not correspond to CMS)");
            }

            // serialNumber (ignored)
            asn.MoveNextCurrentLevelAndExpectTags(2);
            // MoveNextCurrentLevel skips past the imprint's inner elements; the serial number is
            // then decoded only to advance the reader.
            new Asn1Integer(asn);

            // genTime
            asn.MoveNextAndExpectTags(24);
            // Tag 24 is GeneralizedTime; ToLocalTime keeps it comparable with the DateTime.Now
            // default the caller uses.
            DateTime datetst = new Asn1GeneralizedTime(asn).Value.ToLocalTime();
            return datetst;
        }
    }
}
