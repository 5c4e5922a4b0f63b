// Stand-in for Org.Zallanex.Crypto.ChainVerificationPolicy (the maker's crypto library): the
// options of CertificateChecker's chain validation. None checks the validity period of every
// certificate at the validation time; IgnoreCertificateValidity skips that check.
using System;

namespace Org.Zallanex.Crypto
{
    [Flags]
    public enum ChainVerificationPolicy
    {
        None = 0,
        IgnoreCertificateValidity = 1
    }
}
