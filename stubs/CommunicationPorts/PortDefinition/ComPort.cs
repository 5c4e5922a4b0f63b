// Stand-in for the port base class of the maker's port library (CommunicationPorts), used by 022
// and 017. A port carries Modbus frames as "unit + PDU" (no CRC, no MBAP): WriteData frames what
// it is given for its transport, and onDataReceived is raised with "unit + PDU" for every whole
// frame received. The transports are TCPPortManager (MBAP) and SerialPortManager (RTU).
namespace CommunicationPorts.PortDefinition
{
    public abstract class ComPort
    {
        public delegate void DataReceivedHandler(byte[] data);

        public event DataReceivedHandler onDataReceived;

        public abstract bool OpenPort();

        public abstract bool ClosePort();

        public abstract bool WriteData(byte[] frame);

        protected void RaiseDataReceived(byte[] frame)
        {
            DataReceivedHandler handler = onDataReceived;
            if (handler != null)
            {
                handler(frame);
            }
        }
    }
}
