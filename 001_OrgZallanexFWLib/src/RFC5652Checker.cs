/*
 * Verifies a CMS SignedData blob against external content, a precomputed digest or its own
 * embedded content. ValidateCMS parses the ContentInfo and loads the signedData into the cms
 * property. For each SignerInfo it resolves the signer certificate, computes a digest, and
 * verifies the signature over the signed attributes. It then checks the content-type and
 * message-digest attributes. When the SignerInfo carries a time-stamp token, a nested checker
 * validates the token and RFC3161Checker supplies its time. The signer chain is then built at that
 * date and SpecificAnalysis handlers get the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SysadminsLV.Asn1Parser;
using SysadminsLV.Asn1Parser.Universal;
using SysadminsLV.PKI;
using SysadminsLV.PKI.Cryptography.Pkcs;
using Org.Zallanex.Crypto;
using System.IO;
using System.Security;
using System.Diagnostics;
using SysadminsLV.PKI.Tools.MessageOperations;

namespace Org.Zallanex.FWLib
{
    /// <summary>
    /// Different input handled by CMS firmware checker
    /// </summary>
    public enum InputDataType
    {
        /// <summary>
        /// Stream holds the signed content; it is hashed with each signer's digest algorithm.
        /// </summary>
        Data,
        /// <summary>
        /// Stream holds a ready digest whose byte length must equal the digest size of each
        /// signer's algorithm.
        /// </summary>
        Hash,
        /// <summary>
        /// Stream is ignored; the digest covers the content embedded in the CMS itself, which is
        /// how nested time-stamp tokens are checked.
        /// </summary>
        EnvelopedData
    }

    /// <summary>
    /// Carries the result for one signer to SpecificAnalysis handlers: the chain from
    /// CertificateChecker.ValidateCertificateChain and the signer certificate.
    /// </summary>
    internal class CMSEventArgs : EventArgs
    {
        internal X509Certificate2[] Chain { get; set; }
        internal X509Certificate2 Sicertificate { get; set; }
    }

    internal class RFC5652Checker
    {
        private X509Certificate2 TrustAnchor;
        private X509Certificate2 TimestampTrustAnchor;

        /// <summary>
        /// Raised once per SignerInfo after its chain is validated; an exception thrown by a
        /// handler aborts ValidateCMS.
        /// </summary>
        internal event EventHandler<CMSEventArgs> SpecificAnalysis;

        /// <summary>
        /// Set by ValidateCMS; read back after a nested time-stamp validation so the TSTInfo
        /// content can be parsed.
        /// </summary>
        public DefaultSignedPkcs7 cms { get; protected set; }

        internal RFC5652Checker(X509Certificate2 TrustAnchor, X509Certificate2 TimestampTrustAnchor)
        {
            this.TrustAnchor = TrustAnchor;
            this.TimestampTrustAnchor = TimestampTrustAnchor;
        }

        /// <summary>
        /// Returns via certificates the CMS certificate set, and via firstchain the chain of the
        /// last SignerInfo processed. Any failure throws, so a normal return means every signer
        /// passed.
        /// </summary>
        internal void ValidateCMS(byte[] cmsdata, Stream data, InputDataType datatype, ChainVerificationPolicy policy, out X509Certificate2Collection certificates, out X509Certificate2[] firstchain, X509Certificate2Collection userextrastore = null)
        {
            Trace.TraceInformation("Validate CMS");

            Trace.Indent();
            Oid ciOid;

            try
            {
                // MoveNext steps from the outer ContentInfo SEQUENCE to its first child, the
                // contentType OID; any parse error is reported as a malformed ContentInfo.
                Asn1Reader ci = new Asn1Reader(cmsdata);
                ci.MoveNext();
                ciOid = new Asn1ObjectIdentifier(ci).Value;
            }
            catch (Exception)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid CMS Content Info");
            }

            if ("1.2.840.113549.1.7.2".Equals(ciOid.Value))
            {
                try
                {
                    cms = new DefaultSignedPkcs7(cmsdata);
                }
                catch (Exception)
                {
                    throw new System.Security.Cryptography.CryptographicException("Invalid CMS Signed Data");
                }

                Trace.TraceInformation("Certificates:");
                certificates = cms.Certificates;

                firstchain = null;
                foreach (X509Certificate2 c in certificates)
                {
                    Trace.TraceInformation("  " + c.Subject);
                }

                // Refusing an empty signer set guarantees firstchain is assigned before a normal
                // return.
                if (!cms.SignerInfos.Cast<PkcsSignerInfo>().Any())
                {
                    throw new System.Security.Cryptography.CryptographicException("Invalid CMS (no SignerInfo)");
                }

                // The start position is saved so every signer hashes the same bytes; a stream that
                // cannot seek is not rewound between signers.
                long dataStart = (data != null && data.CanSeek) ? data.Position : 0;
                foreach (PkcsSignerInfo si in cms.SignerInfos)
                {
                    // Re-parsing the SignerInfo with the certificate set lets the library match
                    // its SubjectIdentifier; null means no matching certificate was supplied.
                    X509Certificate2 cert = (new PkcsSignerInfo(si.RawData, certificates)).Certificate;
                    if (cert == null)
                    {
                        throw new System.Security.Cryptography.CryptographicException("Invalid SubjectIdentifier in SignerInfo");
                    }

                    HashAlgorithm hashalgo = HashAlgorithm.Create(si.HashAlgorithm.AlgorithmId.FriendlyName);
                    byte[] hash = null;

                    if (datatype != InputDataType.EnvelopedData && data != null && data.CanSeek)
                    {
                        data.Position = dataStart;
                    }

                    switch (datatype)
                    {
                        case InputDataType.Data:
                            hash = hashalgo.ComputeHash(data);
                            break;
                        case InputDataType.Hash:
                            //Assuming le length of RAW data is the same as the expected digest
                            if (hashalgo.HashSize / 8 != data.Length) { throw new System.Security.SecurityException("Size of the hash missmatched size expected by algoithm"); }
                            hash = new Byte[data.Length];
                            if (data.Read(hash, 0, (int)data.Length) != data.Length)
                            {
                                throw new System.Security.SecurityException("Not able to read the file");
                            }
                            break;
                        case InputDataType.EnvelopedData:
                            //Compute digest over the inner data:
                            byte[] content = cms.Content;
                            Trace.TraceInformation("Enveloped content (size=" + content.Length + ")");
                            hash = hashalgo.ComputeHash(content);
                            break;
                        default:
                            throw new System.Exception("Internal error");
                    }

                    MessageSigner signer = new MessageSigner(cert);
                    // For plain rsaEncryption the signature OID names no hash, so the hash comes
                    // from the digest algorithm; otherwise the signer is configured from the raw
                    // signature algorithm identifier.
                    if (si.EncryptedHashAlgorithm.AlgorithmId.Value.Equals("1.2.840.113549.1.1.1"))
                    {
                        signer.HashingAlgorithm = si.HashAlgorithm.AlgorithmId;
                    }
                    else
                    {
                        // Determine the correct hasing algorithm constant
                        signer.getConfiguration(si.EncryptedHashAlgorithm.RawData);
                    }

                    // Replace attribute
                    byte[] encodedattributes = si.AuthenticatedAttributes.Encode();
                    // The signature is computed over the signed attributes encoded as a SET OF,
                    // whose tag byte is 0x31; only the first byte changes, so the length and
                    // contents stay as stored.
                    encodedattributes[0] = 0x31; //We need it, have no idea why

                    // To be encoded with 31 tag as for digest verification
                    if (!signer.VerifyData(encodedattributes, si.EncryptedHash))
                    {
                        throw new System.Security.Cryptography.CryptographicException("Invalid CMS signature");
                    }

                    // Verify the attributes
                    bool found = false;
                    Asn1Reader asn;
                    // The message-digest attribute is mandatory and ties the content to the
                    // signature; the content-type attribute is checked only when present.
                    foreach (AsnEncodedData e in si.AuthenticatedAttributes)
                    {
                        switch (e.Oid.Value)
                        {
                            // Verify the content type
                            case "1.2.840.113549.1.9.3":
                                Oid objId = Asn1Utils.DecodeObjectIdentifier(e.RawData);
                                // The attribute must name the same type as the encapsulated
                                // content, for example TSTInfo inside a time-stamp token.
                                if (!cms.ContentType.Value.Equals(objId.Value))
                                {
                                    throw new System.Security.Cryptography.CryptographicException("Invalid CMS (Content-type attribute value doesn't match CMS Content type)");
                                }
                                break;
                            // verify the message digest
                            case "1.2.840.113549.1.9.4":
                                asn = new Asn1Reader(e.RawData);
                                if (asn.Tag != (byte)Asn1Type.OCTET_STRING)
                                {
                                    throw new System.Security.Cryptography.CryptographicException("Invalid content (Message-digest attribute is not an OCTET_STRING)");
                                }
                                byte[] digest = asn.GetPayload();
                                if (!hash.SequenceEqual(digest))
                                {
                                    throw new System.Security.Cryptography.CryptographicException("Invalid content (Message-digest attribute value doesn't match calculated value)");
                                }
                                found = true;
                                break;
                        }
                    }
                    if (!found)
                    {
                        throw new System.Security.Cryptography.CryptographicException("Invalid content (Message-digest attribute not present)");
                    }

                    // Handle data signed by time stamp token
                    DateTime validationdate = DateTime.Now;

                    // The validation date stays DateTime.Now unless a time-stamp token attribute
                    // is present. If there are several, the last one's time is used.
                    foreach (AsnEncodedData e in si.UnauthenticatedAttributes)
                    {
                        switch (e.Oid.Value)
                        {
                            case "1.2.840.113549.1.9.16.2.14":
                                Trace.TraceInformation("Time Stamp Token");
                                // The token is validated as its own SignedData anchored on
                                // TimestampTrustAnchor, with no handlers attached and no further
                                // time-stamp anchor.
                                RFC5652Checker timestampverfier = new RFC5652Checker(this.TimestampTrustAnchor, null);
                                X509Certificate2Collection tscertificates;
                                X509Certificate2[] tschain;
                                timestampverfier.ValidateCMS(e.RawData, null, InputDataType.EnvelopedData, policy, out tscertificates, out tschain, userextrastore);
                                // Uses the nested checker's parsed cms to confirm the token covers
                                // this signer's signature value.
                                validationdate = RFC3161Checker.ValidateTimeStamp(timestampverfier.cms, si.EncryptedHash);
                                Trace.TraceInformation("Date = " + validationdate.ToString());
                                break;
                        }
                    }


                    // A fresh collection per signer holds the caller's extra certificates plus the
                    // CMS certificates as candidate intermediates, leaving the caller's store
                    // unchanged.
                    X509Certificate2Collection userstore = new X509Certificate2Collection();
                    if (userextrastore != null)
                    {
                        userstore.AddRange(userextrastore);
                    }
                    userstore.AddRange(certificates);

                    // The chain is checked at validationdate, so a valid time stamp lets a
                    // certificate that has since expired still verify.
                    firstchain = CertificateChecker.ValidateCertificateChain(cert, userstore, TrustAnchor, validationdate, policy, true);

                    CMSEventArgs eventArgs = new CMSEventArgs() { Chain = firstchain, Sicertificate = cert };
                    SpecificAnalysis?.Invoke(this, eventArgs);
                }
                Trace.TraceInformation("Verification OK");
            }
            else
            {
                // Only signedData content is accepted.
                throw new System.Security.Cryptography.CryptographicException("CMS content not supported");
            }
            Trace.Unindent();
        }

        /// <summary>
        /// Only parses the CMS and returns its certificate set; no signature or chain check is
        /// done, and parse errors become CryptographicException.
        /// </summary>
        internal static X509Certificate2Collection ExtractCertificateFromCMS(byte[] cmsdata)
        {
            try
            {
                return new DefaultSignedPkcs7(cmsdata).Certificates;
            }
            catch (Exception)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid CMS Signed Data");
            }
        }
    }
}
