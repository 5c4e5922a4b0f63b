using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using Org.Zallanex.Crypto;
using System.Security;
using System.Diagnostics;

namespace Org.Zallanex.FWLib
{
    /// <summary>
    /// Verifies firmware CMS packages against a provisioned master certificate and an anti-rollback
    /// counter. A successful validation can replace MasterCertificate and raise RollBackCounter, so
    /// callers should persist both afterwards.
    /// </summary>
    public class FirmwareChecker
    {
        /// <summary>
        /// Applied to the signer chain and the timestamp chain. Candidate master certificates are
        /// always checked with IgnoreCertificateValidity instead.
        /// </summary>
        private ChainVerificationPolicy Policy { get; set; }

        /// <summary>
        /// Firm, CMS and OSE package signature (read only property)
        /// </summary>
        public X509Certificate2 MasterCertificate { get; private set; }

        /// <summary>
        /// Firm, CMS and OSE package provisioning key (write only property)
        /// </summary>
        public X509Certificate2 TrustAnchorCA { private get; set; }

        /// <summary>
        /// CMS time stamp provisioning key (write only property)
        /// </summary>
        public X509Certificate2 TimestampCA { private get; set; }

        /// <summary>
        /// OSE package anti rollback counter (read only property)
        /// </summary>
        public int RollBackCounter { get; private set; }

        /// <summary>
        /// Intermediate certificates stored on the target
        /// </summary>
        public X509Certificate2Collection UserExtraStore { private get; set; }

        /// <summary>
        /// Constructor initializing the firmware checker with default values
        /// </summary>
        /// <param name="master">Firm, CMS and OSE package provisioning key (mandatory)</param>
        /// <param name="rbc">OSE package anti rollback counter (mandatory)</param>
        public FirmwareChecker(X509Certificate2 master, int rbc, ChainVerificationPolicy policy)
        {
            this.MasterCertificate = master;
            // TrustAnchorCA keeps this certificate even when MasterCertificate is later replaced
            // during validation. With a null master, both the chain anchor and all master checks
            // are absent.
            this.TrustAnchorCA = master;
            // Passing -1 disables the anti-rollback check entirely.
            this.RollBackCounter = rbc;
            this.Policy = policy;
        }

        /// <summary>
        /// Constructor initializing the firmware checker without any usable import security setting
        /// </summary>
        public FirmwareChecker(int rbc, ChainVerificationPolicy policy) : this(null, rbc, policy)
        {
        }

        /// <summary>
        /// Method called during verification of a CMS signature to check and update the firm signature certificate (Master key)
        /// </summary>
        /// <param name="e">Structure passed by reference from caller containing several information relative to the CMS</param>
        /// <exception cref="System.Security.SecurityException">Throwed if de provisioned key is unvalid (different from the signature one)</exception>
        private void CheckAndUpdateMaster(CMSEventArgs e)
        {
            // Chain[1] is the issuer of the signer certificate. Only its public key has to match
            // the provisioned master, so a re-signed master with the same key is still accepted.
            if (e.Chain.Length < 2 || !e.Chain[1].GetPublicKey().SequenceEqual(this.MasterCertificate.GetPublicKey()))
            {
                throw new SecurityException("Provisioned master PK != CMS master PK");
            }
            else if (!e.Chain[1].RawData.SequenceEqual(this.MasterCertificate.RawData))
            {
                // Same key but different certificate bytes means a re-issued master. Adopting it
                // here lets the raw-byte comparison in ValidateContent succeed for this package.
                Trace.TraceInformation("Master certificate has been resigned (provision it)");
                this.MasterCertificate = e.Chain[1];
            }
        }

        /// <summary>
        /// Method called during verification of a CMS signature to check and update the firmware counter (version)
        /// This is an anti roll back counter for the OSE package.
        /// Specified as a string in the subject of the system integrator certificate
        /// </summary>
        /// <param name="e">Structure passed by reference from caller containing several information relative to the CMS</param>
        /// <exception cref="System.Security.SecurityException">Throwed if de anti roll back couunter is decremented</exception>
        private void CheckAndUpdateRBC(CMSEventArgs e)
        {
            // The counter is read from the SERIALNUMBER attribute of the signer subject. If the
            // attribute is missing, the check is silently skipped and the counter is unchanged.
            string rbcstring = e.Sicertificate.Subject.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(s => s.StartsWith("SERIALNUMBER="));
            if (rbcstring != null)
            {
                rbcstring = rbcstring.Substring("SERIALNUMBER=".Length);
                Trace.TraceInformation("RBC = " + rbcstring);
                // int.Parse throws FormatException or OverflowException on a non-numeric or
                // out-of-range value, which aborts validation.
                int intrbcstring = int.Parse(rbcstring);
                // An equal counter is accepted without change. Only a lower value is rejected, so
                // the stored counter never decreases. For example, stored 5 accepts 5 or 7
                // (becoming 7) and rejects 4.
                if (this.RollBackCounter > intrbcstring)
                {
                    throw new SecurityException("Roll Back Counter decremented!");
                }
                else if (this.RollBackCounter < intrbcstring)
                {
                    Trace.TraceInformation("New RollBack Counter = " + intrbcstring.ToString());
                    this.RollBackCounter = intrbcstring;
                }
            }
        }

        /// <summary>
        /// This method is called by RFC5652Checker to this the CMSFirmwareCheckAndUpdateSecuritySetting method specific to the firmware checker.
        /// Will call checkAndUpdateMaster and/or checkAndUpdateRBC depending on the configuration of the firmware checker
        /// </summary>
        /// <param name="sender">Ignored</param>
        /// <param name="e">Structure passed by reference from caller containing several information relative to the CMS</param>
        private void CMSFirmwareCheckAndUpdateSecuritySetting(object sender, CMSEventArgs e)
        {
            if (this.MasterCertificate != null)
            {
                this.CheckAndUpdateMaster(e);
            }

            // -1 is the "no counter" value set through the constructor.
            if (this.RollBackCounter != -1)
            {
                this.CheckAndUpdateRBC(e);
            }
        }

        /// <summary>
        /// Analyze a CMS content (Firmware or General)
        /// </summary>
        /// <param name="cmsdata">CMS content from the embedded CMS signature</param>
        /// <param name="data">Stream containing the firmware content or the hash</param>
        /// <param name="datatype">Type of data (Firmware/Hash/CMS data)</param>
        internal void ValidateContent(byte[] cmsdata, Stream data, InputDataType datatype)
        {
            RFC5652Checker rfc5652 = new RFC5652Checker(this.TrustAnchorCA, this.TimestampCA);
            // The handler runs inside ValidateCMS once per SignerInfo, after that signer's chain
            // has been validated. It may already have replaced MasterCertificate before the check
            // below.
            rfc5652.SpecificAnalysis += this.CMSFirmwareCheckAndUpdateSecuritySetting;
            X509Certificate2Collection collect;
            X509Certificate2[] chain;
            rfc5652.ValidateCMS(cmsdata, data, datatype, this.Policy, out collect, out chain, this.UserExtraStore);

            if (this.MasterCertificate != null)
            {
                // After ValidateCMS, chain holds the chain of the last SignerInfo processed. A CMS
                // with no signers has already been refused there.
                if ((chain == null) || (chain.Length < 2) || !chain[1].RawData.SequenceEqual(this.MasterCertificate.RawData))
                {
                    throw new SecurityException("Signature certificate not issued by master certificate");
                }
                // Looks in the embedded certificates for a CA certificate issued directly by the
                // current master. The first one found becomes the new master.
                foreach (X509Certificate2 cert in collect)
                {
                    // Validity dates are ignored so an expired candidate is still recognised. The
                    // final flag differs from the signer-chain call in RFC5652Checker.
                    X509Certificate2[] ch = CertificateChecker.ValidateCertificateChain(cert, this.UserExtraStore, this.TrustAnchorCA, ChainVerificationPolicy.IgnoreCertificateValidity, false);
                    bool found = false;
                    if (ch != null && ch.Length >= 2 && ch[1].RawData.SequenceEqual(this.MasterCertificate.RawData))
                    {
                        foreach (X509Extension extension in cert.Extensions)
                        {
                            // Basic Constraints extension OID; only a certificate marked as a CA
                            // qualifies.
                            if ("2.5.29.19".Equals(extension.Oid.Value))
                            {
                                X509BasicConstraintsExtension cabit = extension as X509BasicConstraintsExtension;
                                if (cabit != null && cabit.CertificateAuthority)
                                {
                                    Trace.TraceInformation("CMS contains a new master certificate (provision it)");
                                    this.MasterCertificate = cert;
                                    found = true;
                                }
                                // Only the first Basic Constraints extension of a certificate is
                                // examined.
                                break;
                            }
                        }
                    }
                    if (found) break;
                }
            }
        }

        /// <summary>
        /// Verify the firmware CMS.
        /// If verification is not OK a SecurityException will be thrown.
        /// Verfiiy the CMS and fill the signature certificate and firmware version to the firmware checker
        /// </summary>
        /// <param name="cmsdata">Byte array containing the CMS data</param>
        /// <param name="data">Stream containing the firmware content</param>
        /// <param name="datatype">Type of data (Firmware/Hash/CMS data)</param>
        public void ValidateFirmware(byte[] cmsdata, Stream data, InputDataType datatype)
        {
            if (cmsdata == null)
            {
                throw new ArgumentNullException("cmsdata");
            }
            // A null data stream is only usable with EnvelopedData, where the digest is taken over
            // the embedded content.
            this.ValidateContent(cmsdata, data, datatype);
        }

        /// <summary>
        /// Static method used to extract certificates from a firmware CMS (public helper method)
        /// </summary>
        public static X509Certificate2Collection ExtractCertificateFromCMS(byte[] cmsdata)
        {
            return RFC5652Checker.ExtractCertificateFromCMS(cmsdata);
        }
    }
}
