// Stand-in for the link kinds of the maker's port library (CommunicationPorts), used by 017: the
// names ComModule and ConfigControl store as the active protocol.
namespace CommunicationPorts.PortDefinition
{
    public enum PortType
    {
        SERIAL,
        TCP,
        IPV4,
        IPV6
    }
}
