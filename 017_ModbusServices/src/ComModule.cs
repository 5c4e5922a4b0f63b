/*
 * Keeps one shared set of Modbus communication objects: a Modbus manager, a message executor built
 * on it, and active and default serial, IPv4 and IPv6 port managers. The first read of
 * ComComponent builds all of them. The static loadConfig, loadFullConfig and SetActiveComm methods
 * write settings into that instance. The m_protocol string decides which active port PortManager
 * returns and what GetCommStrFromConfig serializes. Set m_protocol before casting PortManager,
 * because the cast depends on which port manager it selects.
 */
using System;
using ModbusServices.MessageExecutor;
using ModbusProtocol.ModbusManager;
using CommunicationPorts.PortDefinition;
using CommunicationPorts.SerialPort;
using FileManager.FileManagerRemote.RemoteServer;
using FileManager.Manager;
using CommunicationPorts.TCPPort;
using System.Xml.Serialization;
using FileManager.RequiredInterfaces;
using FileManager.ProvidedObjects;

namespace ModbusServices
{
    public class ComModule
    {
        /// <summary>
        /// Device namespace
        /// </summary>
        private const string DEVICE_NAMESPACE = "zallanex";

        /// <summary>
        /// TCP port
        /// </summary>
        public const string TCP_PORT = "502";
        /// <summary>
        /// Backing field for the lazily created shared instance; it stays null until ComComponent
        /// is first read or assigned.
        /// </summary>
        private static ComModule _comModule = null;

        /// <summary>
        /// handle modbus messages reveived from fieldbus
        /// </summary>
        private MessageExecutorMgr messageExecutorMgr;
        private ModbusManager modbusManager;
        /// <summary>
        /// Active port managers are the ones PortManager hands out and loadConfig edits; the
        /// Default* managers only receive values from loadFullConfig and are never selected by
        /// m_protocol.
        /// </summary>
        private ComPort serialPortManager;
        private ComPort defaultSerialPortManager;
        private ComPort tcpIpv4PortManager;
        private ComPort defaultTcpIpv4PortManager;
        private ComPort tcpIpv6PortManager;
        private ComPort defaultTcpIpv6PortManager;
        /// <summary>
        /// Selector compared case-sensitively against "SERIAL", "TCP", "IPV4" and "IPV6"; any other
        /// value, including null, leaves no active port.
        /// </summary>
        public String m_protocol;

        public static ComModule ComComponent
        {
            get
            {
                // Lazy creation on first access; the setter can replace or clear the instance, and
                // clearing it makes the next read build a fresh one with new port managers.
                if (_comModule == null)
                {
                    _comModule = new ComModule();
                }
                return _comModule;
            }
            set { ComModule._comModule = value; }
        }

        public MessageExecutorMgr MessageExecutorMgr
        {
            get { return messageExecutorMgr; }
            set { messageExecutorMgr = value; }
        }

        public ModbusManager ModbusManager
        {
            get { return modbusManager; }
            set { modbusManager = value; }
        }

        public ComPort SerialPortManager
        {
            get { return serialPortManager; }
            set { serialPortManager = value; }
        }

        public ComPort DefaultSerialPortManager
        {
            get { return defaultSerialPortManager; }
            set { defaultSerialPortManager = value; }
        }

        public ComPort TcpIpv4PortManager
        {
            get { return tcpIpv4PortManager; }
            set { tcpIpv4PortManager = value; }
        }

        public ComPort DefaultTcpIpv4PortManager
        {
            get { return defaultTcpIpv4PortManager; }
            set { defaultTcpIpv4PortManager = value; }
        }
        public ComPort TcpIpv6PortManager
        {
            get { return tcpIpv6PortManager; }
            set { tcpIpv6PortManager = value; }
        }

        public ComPort DefaultTcpIpv6PortManager
        {
            get { return defaultTcpIpv6PortManager; }
            set { defaultTcpIpv6PortManager = value; }
        }

        /// <summary>
        /// Current port connected
        /// </summary>
        public ComPort PortManager
        {
            get
            {
                // "TCP" and "IPV4" both select the IPv4 manager, so the two names configure the
                // same object.
                if (m_protocol == "SERIAL")
                    return serialPortManager;
                else if (m_protocol == "TCP" || m_protocol == "IPV4")
                    return tcpIpv4PortManager;
                else if (m_protocol == "IPV6")
                    return tcpIpv6PortManager;
                else
                    return null;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private ComModule()
        {
            // The Modbus manager is created first because the message executor needs it in its
            // constructor.
            ModbusFactory modbusFactory = new ModbusFactory();
            modbusManager = modbusFactory.ModbusManagerFactory(true);
            messageExecutorMgr = new MessageExecutorMgr(modbusManager);

            // On a new instance every port field is still null, so each check creates a fresh
            // manager, giving six separate port objects.
            if (tcpIpv4PortManager == null)
                tcpIpv4PortManager = new TCPPortManager();

            if (tcpIpv6PortManager == null)
                tcpIpv6PortManager = new TCPPortManager();

            if (serialPortManager == null)
                serialPortManager = new SerialPortManager();

            // Load Communication default config
            if (defaultTcpIpv4PortManager == null)
                defaultTcpIpv4PortManager = new TCPPortManager();

            if (defaultTcpIpv6PortManager == null)
                defaultTcpIpv6PortManager = new TCPPortManager();

            if (defaultSerialPortManager == null)
                defaultSerialPortManager = new SerialPortManager();
        }

        /// <summary>
        /// Load serial config
        /// </summary>
        /// <param name="protocol">the selected protocol SERIAL, IPV4, IPV6</param>
        /// <param name="Baudrate">Selected baudrate for serial connection</param>
        /// <param name="DataFormat">Selected data format for serial connection</param>
        /// <param name="Parity">Selected parity for serial connection</param>
        /// <param name="StopBits">Selected stop bits for serial connection</param>
        /// <param name="comPort">Selected com port for serial connection</param>
        /// <param name="mdbAddr">Device address</param>
        static public void loadConfig(string protocol, string Baudrate, string DataFormat, string Parity, string StopBits, string comPort, string mdbAddr)
        {
            // m_protocol is set before the casts because PortManager reads it. protocol must be
            // "SERIAL": a TCP value makes PortManager return a TCPPortManager and the cast throws,
            // and an unknown value returns null.
            ComComponent.m_protocol = protocol;
            ((SerialPortManager)ComComponent.PortManager).BaudRate = Baudrate;
            ((SerialPortManager)ComComponent.PortManager).DataBits = DataFormat;
            ((SerialPortManager)ComComponent.PortManager).Parity = Parity;
            ((SerialPortManager)ComComponent.PortManager).StopBits = StopBits;
            ((SerialPortManager)ComComponent.PortManager).PortName = comPort;
            // byte.Parse accepts "0" to "255", for example "248" gives 248. A larger number throws
            // OverflowException and non-numeric text throws FormatException, and by then the port
            // fields above are already changed.
            ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress = byte.Parse(mdbAddr);
        }

        /// <summary>
        /// Load TCP config
        /// </summary>
        /// <param name="i_protocol"></param>
        /// <param name="ipAddr"></param>
        /// <param name="ipPort"></param>
        /// <param name="mdbAddr"></param>
        static public void loadConfig(string i_protocol, string ipAddr, string ipPort, string mdbAddr)
        {
            // i_protocol must be "TCP", "IPV4" or "IPV6" so that PortManager returns a
            // TCPPortManager. "SERIAL" makes the cast fail, and an unknown value yields null.
            ComComponent.m_protocol = i_protocol;
            ((TCPPortManager)ComComponent.PortManager).IPAddress = ipAddr;
            ((TCPPortManager)ComComponent.PortManager).Port = ipPort;
            // Same byte range rule as the serial overload: values outside 0 to 255 throw after the
            // IP address and port have already been stored.
            ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress = byte.Parse(mdbAddr);
        }

        /// <summary>
        /// convert configuration data to string
        /// </summary>
        /// <returns>string containing data to store</returns>
        public String GetCommStrFromConfig()
        {
            // An unmatched or null protocol leaves this empty string as the result, since
            // string.Compare with null does not throw here.
            string retVal = string.Empty;

            // Matches against enum names, so PortType.IPV4.ToString() yields "IPV4"; the
            // comparison is ordinal-insensitive to culture only as far as string.Compare's default
            // culture rules go.
            if (string.Compare(m_protocol, PortType.IPV4.ToString()) == 0
                || string.Compare(m_protocol, PortType.TCP.ToString()) == 0)
            {
                retVal = m_protocol + "," + ((TCPPortManager)tcpIpv4PortManager).IPAddress + "," + ((TCPPortManager)tcpIpv4PortManager).Port;
            }
            else if (string.Compare(m_protocol, PortType.SERIAL.ToString()) == 0)
            {
                // Field order is port name, baud rate, data bits, parity, stop bits, e.g.
                // "SERIAL,COM3,19200,8,Even,One".
                retVal = m_protocol + "," + ((SerialPortManager)serialPortManager).PortName + "," + ((SerialPortManager)serialPortManager).BaudRate + "," + ((SerialPortManager)serialPortManager).DataBits + "," + ((SerialPortManager)serialPortManager).Parity + "," + ((SerialPortManager)serialPortManager).StopBits;
            }

            // A separate if rather than part of the chain above; only "IPV6" can match it, so it
            // never overwrites a value built above.
            if (string.Compare(m_protocol, PortType.IPV6.ToString()) == 0)
            {
                retVal = m_protocol + "," + ((TCPPortManager)tcpIpv6PortManager).IPAddress + "," + ((TCPPortManager)tcpIpv6PortManager).Port;
            }
            else
            {
                //Do nothing
            }

            // The result is the comma-joined text for the selected protocol, or an empty string.
            return retVal;
        }

        /// <summary>
        /// load communication configuration description
        /// </summary>
        /// <param name="baudrate">baurdrate value</param>
        /// <param name="dataFormat">data bits value</param>
        /// <param name="parity">parity value</param>
        /// <param name="stopBits">stopbits value</param>
        /// <param name="comPort">serial port used</param>
        /// <param name="mdbAdressSRL">Serial modbus address</param>
        /// <param name="ipv4Adress">ipv4 ip address</param>
        /// <param name="ipv4port">ipv4 port</param>
        /// <param name="ipv4MdbAdress">ipv4 modbus address</param>
        /// <param name="ipv6Adress">ipv6 ip address</param>
        /// <param name="ipv6port">ipv6 port</param>
        /// <param name="ipv6MdbAdress">ipv6 modbus address</param>
        static public void loadFullConfig(string baudrate, string dataFormat, string parity, string stopBits, string comPort, string mdbAdressSRL,
                                                    string ipv4Adress, string ipv4port, string ipv4MdbAdress,
                                                    string ipv6Adress, string ipv6port, string ipv6MdbAdress)
        {
            //Load Ethernet config
            //IPv4
            ((TCPPortManager)ComComponent.TcpIpv4PortManager).IPAddress = ipv4Adress;
            ((TCPPortManager)ComComponent.TcpIpv4PortManager).Port = ipv4port;
            ((TCPPortManager)ComComponent.DefaultTcpIpv4PortManager).IPAddress = ipv4Adress;
            ((TCPPortManager)ComComponent.DefaultTcpIpv4PortManager).Port = ipv4port;


            //IPv6
            ((TCPPortManager)ComComponent.TcpIpv6PortManager).IPAddress = ipv6Adress;
            ((TCPPortManager)ComComponent.TcpIpv6PortManager).Port = ipv6port;
            ((TCPPortManager)ComComponent.DefaultTcpIpv6PortManager).IPAddress = ipv6Adress;
            ((TCPPortManager)ComComponent.DefaultTcpIpv6PortManager).Port = ipv6port;

            //Load Serial Config
            ((SerialPortManager)ComComponent.SerialPortManager).BaudRate = baudrate;
            ((SerialPortManager)ComComponent.SerialPortManager).DataBits = dataFormat;
            ((SerialPortManager)ComComponent.SerialPortManager).Parity = parity;
            ((SerialPortManager)ComComponent.SerialPortManager).StopBits = stopBits;
            ((SerialPortManager)ComComponent.SerialPortManager).PortName = comPort;

            ((SerialPortManager)ComComponent.DefaultSerialPortManager).BaudRate = baudrate;
            ((SerialPortManager)ComComponent.DefaultSerialPortManager).DataBits = dataFormat;
            ((SerialPortManager)ComComponent.DefaultSerialPortManager).Parity = parity;
            ((SerialPortManager)ComComponent.DefaultSerialPortManager).StopBits = stopBits;
            ((SerialPortManager)ComComponent.DefaultSerialPortManager).PortName = comPort;

            // Copies the same values into both the active and default managers for all three
            // transports, without touching m_protocol. The only Modbus address applied is
            // mdbAdressSRL, parsed under the 0 to 255 rule.
            ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress = byte.Parse(mdbAdressSRL);
        }

        /// <summary>
        /// Active the selected port
        /// </summary>
        /// <param name="activeComm">the protocol to activate</param>
        static public void SetActiveComm(String activeComm)
        {
            // Only changes which manager PortManager returns; nothing here opens, closes or
            // reconfigures a port, and an unknown name makes PortManager return null.
            ComComponent.m_protocol = activeComm;
        }

    }
}
