// Stand-in for Org.Zallanex.Crypto.CertificateChecker (the maker's crypto library): builds a
// certificate chain, leaf first, from the extra store and the trust anchor, verifying each
// signature (and that each issuer is a CA) with BouncyCastle, since Mono's X509Chain cannot decode
// EC keys and accepts partial chains. The chain must end on a certificate whose bytes equal the
// anchor; with no anchor, the chain as built is accepted. Unless the policy says
// IgnoreCertificateValidity, every certificate must be valid at the validation time. On failure it
// throws SecurityException when throwOnFailure is set, else returns null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;

namespace Org.Zallanex.Crypto
{
    public static class CertificateChecker
    {
        public static X509Certificate2[] ValidateCertificateChain(X509Certificate2 certificate, X509Certificate2Collection extraStore, X509Certificate2 trustAnchor, ChainVerificationPolicy policy, bool throwOnFailure)
        {
            return ValidateCertificateChain(certificate, extraStore, trustAnchor, DateTime.Now, policy, throwOnFailure);
        }

        public static X509Certificate2[] ValidateCertificateChain(X509Certificate2 certificate, X509Certificate2Collection extraStore, X509Certificate2 trustAnchor, DateTime validationTime, ChainVerificationPolicy policy, bool throwOnFailure)
        {
            List<X509Certificate2> pool = extraStore?.Cast<X509Certificate2>().ToList() ?? new List<X509Certificate2>();
            if (trustAnchor != null)
            {
                pool.Add(trustAnchor);
            }
            List<X509Certificate2> chain = new List<X509Certificate2> { certificate };
            string error = Build(chain, pool, trustAnchor) ? null : "no chain to the trust anchor for " + certificate.Subject;
            if (error == null && !policy.HasFlag(ChainVerificationPolicy.IgnoreCertificateValidity))
            {
                DateTime time = validationTime.ToUniversalTime();
                X509Certificate2 invalid = chain.FirstOrDefault(c => time < c.NotBefore.ToUniversalTime() || time > c.NotAfter.ToUniversalTime());
                error = invalid == null ? null : invalid.Subject + " is not valid at " + validationTime;
            }
            if (error == null)
            {
                return chain.ToArray();
            }
            if (throwOnFailure)
            {
                throw new SecurityException("Certificate chain validation failed: " + error);
            }
            return null;
        }

        // Depth-first search for an issuer path; each certificate is used once, so it ends.
        private static bool Build(List<X509Certificate2> chain, List<X509Certificate2> pool, X509Certificate2 trustAnchor)
        {
            X509Certificate2 current = chain[chain.Count - 1];
            if (trustAnchor != null && current.RawData.SequenceEqual(trustAnchor.RawData))
            {
                return true;
            }
            foreach (X509Certificate2 issuer in pool)
            {
                if (chain.Any(c => c.RawData.SequenceEqual(issuer.RawData)) || !IsIssuedBy(current, issuer))
                {
                    continue;
                }
                chain.Add(issuer);
                if (Build(chain, pool, trustAnchor))
                {
                    return true;
                }
                chain.RemoveAt(chain.Count - 1);
            }
            return trustAnchor == null;
        }

        private static bool IsIssuedBy(X509Certificate2 certificate, X509Certificate2 issuer)
        {
            X509CertificateParser parser = new X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate subject = parser.ReadCertificate(certificate.RawData);
            Org.BouncyCastle.X509.X509Certificate authority = parser.ReadCertificate(issuer.RawData);
            if (!subject.IssuerDN.Equivalent(authority.SubjectDN) || authority.GetBasicConstraints() < 0)
            {
                return false;
            }
            try
            {
                subject.Verify(authority.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
