/*
 * Carries serial port parameters for IModbusSerialProxy.Connect, all held as strings, even numeric
 * ones; nothing here checks or converts them.
 */
namespace DALLATRA.Proxy.Interfaces
{
    public class SerialConnectionSetting
    {
        public string ComPort { get; set; }
        public string BaudRate { get; set; }
        public string Timeout { get; set; }
        public string Parity { get; set; }
        public string DataBits { get; set; }
        public string StopBits { get; set; }
        public string InterCharTimeout { get; set; }
    }
}
