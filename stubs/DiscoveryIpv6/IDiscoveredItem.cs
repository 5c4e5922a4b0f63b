// Stand-in for DiscoveryIpv6.IDiscoveredItem of the maker's IPv6 discovery library (used by 017
// DiscoveryForm): what discovery tells about one drive on the network.
namespace DiscoveryIpv6
{
    public interface IDiscoveredItem
    {
        /// <summary>The IPv6 address without interface, e.g. "fe80::1".</summary>
        string IPv6Addr { get; }

        /// <summary>The address with its interface id, "address%interface", e.g. "fe80::1%2".</summary>
        string IPv6AddrIntID { get; }

        string MacAddress { get; }

        string DeviceName { get; }

        string CommRef { get; }

        string ApplicationName { get; }

        string SoftwareVersion { get; }
    }
}
