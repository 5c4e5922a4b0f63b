// Stand-in for the maker's register of accepted help-file hashes
// (Tools.CyberSecurity.HelpDocumentHashRegister). The accepted hashes are the maker's and are not
// known here, so the list is empty: every help file is refused as invalid, and the check stays.
using System.Collections.Generic;

namespace Tools.CyberSecurity
{
    public static class HelpDocumentHashRegister
    {
        public static readonly List<string> PossibleChmHashKeys = new List<string>();
    }
}
