using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Org.Zallanex.FWLib
{
    /// <summary>
    /// CMS/PKCS7 signature verifier
    /// Analyze buffers containing CMS/PKCS7 signature
    /// Verify the CMS/PKCS7 signature certificate chain
    /// Verify the CMS/PKCS7 signature digest
    /// Verify the firmware digest
    /// </summary>
    public class FirmwareBinarySignatureChecker
    {
        /// <summary>
        /// X509 signer certificate
        /// </summary>
        private X509Certificate2 signer;

        /// <summary>
        /// Contructor specifying the chain of certificate
        /// </summary>
        /// <param name="_signer">Receiver for the leaf certificate of the chain</param>
        public FirmwareBinarySignatureChecker(X509Certificate2 _signer)
        {
            this.signer = _signer;
        }

        /// <summary>
        /// Validate a CMS content containing a firmware hash
        /// </summary>
        public void ValidateHash(byte[] hash, byte[] signature,
            HashAlgorithmName hashName,
            RSASignaturePadding padding)
        {
            System.Diagnostics.Trace.TraceInformation("Hash : " + BitConverter.ToString(hash));
            System.Diagnostics.Trace.TraceInformation("Signature : " + BitConverter.ToString(signature));
            bool valid = false;
            RSA rsa = signer.GetRSAPublicKey();
            if (rsa != null)
            {
                // Check the signature and report a problem if it can't be verified.
                System.Diagnostics.Trace.TraceInformation("RSA signer");
                // hashName and padding are only used for RSA keys. They are ignored on the ECDSA
                // path.
                valid = rsa.VerifyHash(hash, signature, hashName, padding);
            }
            else
            {
                ECDsa ecdsa = signer.GetECDsaPublicKey();
                if (ecdsa != null)
                {
                    ECParameters p = ecdsa.ExportParameters(false);
                    System.Diagnostics.Trace.TraceInformation("ECDSA signer : " + p.Curve.Oid.FriendlyName);
                    // .NET ECDsa.VerifyHash expects the raw r||s form, whereas CMS carries ECDSA
                    // signatures as a DER SEQUENCE of two INTEGERs, hence the conversion.
                    byte[] Signaturebin = Crypto.ECDSALib.SignatureDerToRaw(0, signature);
                    System.Diagnostics.Trace.TraceInformation("Signaturebin : " + BitConverter.ToString(Signaturebin));
                    valid = ecdsa.VerifyHash(hash, Signaturebin);
                }
            }
            if (!valid)
            {
                throw new System.Security.SecurityException("Invalid signature");
            }
        }

        /// <summary>
        /// Validate a CMS content containing a firmware hash
        /// </summary>
        public void ValidateHashRAW(byte[] hash, byte[] signature,
            HashAlgorithmName hashName,
            RSASignaturePadding padding)
        {
            System.Diagnostics.Trace.TraceInformation("Hash : " + BitConverter.ToString(hash));
            System.Diagnostics.Trace.TraceInformation("Signature : " + BitConverter.ToString(signature));
            bool valid = false;
            RSA rsa = signer.GetRSAPublicKey();
            if (rsa != null)
            {
                // Check the signature and report a problem if it can't be verified.
                System.Diagnostics.Trace.TraceInformation("RSA signer");
                valid = rsa.VerifyHash(hash, signature, hashName, padding);
            }
            else
            {
                ECDsa ecdsa = signer.GetECDsaPublicKey();
                if (ecdsa != null)
                {
                    ECParameters p = ecdsa.ExportParameters(false);
                    System.Diagnostics.Trace.TraceInformation("ECDSA signer : " + p.Curve.Oid.FriendlyName);
                    valid = ecdsa.VerifyHash(hash, signature);
                }

            }
            if (!valid)
            {
                throw new System.Security.SecurityException("Invalid signature");
            }
        }
    }
}
