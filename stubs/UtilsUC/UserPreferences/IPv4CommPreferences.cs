// Stand-in for the IPv4 part of the maker's communication preferences (UtilsUC, used by 017
// PortsContainer): address, TCP port and Modbus unit id.
namespace UtilsUC.UserPreferences
{
    public class IPv4CommPreferences
    {
        public string IPAddress { get; set; }

        public string Port { get; set; }

        public string MdbUnitId { get; set; }
    }
}
