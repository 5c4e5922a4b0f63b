// Stand-in for the serial part of the maker's communication preferences (UtilsUC, used by 017
// PortsContainer): port name, parity "E"/"O"/"N", stop bits "1"/"1.5"/"2", data bits, baud rate.
namespace UtilsUC.UserPreferences
{
    public class SerialCommPreferences
    {
        public string ComPort { get; set; }

        public string Parity { get; set; }

        public string StopBits { get; set; }

        public string DataFormat { get; set; }

        public string BaudRate { get; set; }
    }
}
