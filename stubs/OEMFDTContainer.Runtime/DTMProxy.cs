// Stand-in for the FDT host's container runtime, used by 014's hosts: a DTM proxy whose function
// XML is the text of a file, read anew on each request as a DTM builds it anew.
using System.IO;

namespace OEMFDTContainer.Runtime
{
    public class DTMProxy : IDTMProxy
    {
        private readonly string functionsFile;

        public DTMProxy(string functionsFile)
        {
            this.functionsFile = functionsFile;
        }

        public string FDTXmlFunctions
        {
            get { return File.ReadAllText(functionsFile); }
        }
    }
}
