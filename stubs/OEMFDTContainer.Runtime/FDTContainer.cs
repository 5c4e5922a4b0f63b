// Stand-in for the FDT host's container runtime, used by 014's project service: opening a DTM
// function is the host's work, so the stand-in only reports each request, one line to Report
// (standard output unless the host sets another writer).
using System;
using System.IO;

namespace OEMFDTContainer.Runtime
{
    public static class FDTContainer
    {
        public static TextWriter Report { get; set; } = Console.Out;

        public static void OpenFunction(string dtmType, string functionId)
        {
            Report.WriteLine("open function " + functionId + " of DTM " + dtmType);
        }
    }
}
