// Stand-in for the FDT host's container runtime, used by 014: the proxy of one DTM in the
// project, which serves the function XML the DTM returns.
namespace OEMFDTContainer.Runtime
{
    public interface IDTMProxy
    {
        string FDTXmlFunctions { get; }
    }
}
