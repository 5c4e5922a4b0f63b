// Stand-in for DiscoveryIpv6.DiscoveredItemEventArgs of the maker's IPv6 discovery library (used
// by 017 DiscoveryForm): carries the drive a discovery announcement is about.
using System;

namespace DiscoveryIpv6
{
    public class DiscoveredItemEventArgs : EventArgs
    {
        public DiscoveredItemEventArgs(IDiscoveredItem item)
        {
            Item = item;
        }

        public IDiscoveredItem Item { get; private set; }
    }
}
