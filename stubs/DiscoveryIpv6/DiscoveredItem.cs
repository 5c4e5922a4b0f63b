// Stand-in for DiscoveryIpv6.DiscoveredItem of the maker's IPv6 discovery library (used by 017
// DiscoveryForm and DiscoveredDevice): one drive found on the network.
namespace DiscoveryIpv6
{
    public class DiscoveredItem : IDiscoveredItem
    {
        public DiscoveredItem(string ipv6AddrIntId, string macAddress, string deviceName, string commRef, string applicationName, string softwareVersion)
        {
            IPv6AddrIntID = ipv6AddrIntId;
            MacAddress = macAddress;
            DeviceName = deviceName;
            CommRef = commRef;
            ApplicationName = applicationName;
            SoftwareVersion = softwareVersion;
        }

        public string IPv6Addr
        {
            get { return IPv6AddrIntID == null ? null : IPv6AddrIntID.Split('%')[0]; }
        }

        public string IPv6AddrIntID { get; set; }

        public string MacAddress { get; set; }

        public string DeviceName { get; set; }

        public string CommRef { get; set; }

        public string ApplicationName { get; set; }

        public string SoftwareVersion { get; set; }
    }
}
