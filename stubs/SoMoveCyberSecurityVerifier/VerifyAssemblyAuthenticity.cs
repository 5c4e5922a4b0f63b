// Stand-in for the maker's assembly authenticity verifier used by 019. The real one checks the
// maker's code signature on the running assemblies; this stand-in verifies nothing.
namespace SoMoveCyberSecurityVerifier
{
    public class VerifyAssemblyAuthenticity
    {
        /// <summary>Verifies nothing: there is no maker's signature to check here.</summary>
        public void InitializeAuthenticity()
        {
        }
    }
}
