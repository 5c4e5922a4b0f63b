// Stand-in for UtilsUC.UserPreferences.UserPrefsCommunication of the maker's utility library (used
// by 017 PortsContainer). The communication preferences a host keeps for its user: the serial and
// IPv4 settings and the active link ("SERIAL", "TCP", "IPV4" or "IPV6"). CreateDefault gives a
// serial link on the first serial port at 19200 8E1 and a loopback IPv4 link on port 502.
namespace UtilsUC.UserPreferences
{
    public class UserPrefsCommunication
    {
        public SerialCommPreferences SerialCommPreferences { get; set; }

        public IPv4CommPreferences IPv4CommPreferences { get; set; }

        public string ActiveComm { get; set; }

        public static UserPrefsCommunication CreateDefault()
        {
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            return new UserPrefsCommunication
            {
                SerialCommPreferences = new SerialCommPreferences
                {
                    ComPort = ports.Length > 0 ? ports[0] : string.Empty,
                    Parity = "E",
                    StopBits = "1",
                    DataFormat = "8",
                    BaudRate = "19200"
                },
                IPv4CommPreferences = new IPv4CommPreferences
                {
                    IPAddress = "127.0.0.1",
                    Port = "502",
                    MdbUnitId = "248"
                },
                ActiveComm = "SERIAL"
            };
        }
    }
}
