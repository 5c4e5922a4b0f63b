// Stand-in for ATVLib.ATVDevice of the maker's drive-access library (used by 017 ConfigControl
// and DiscoveryForm). A plain stand-in for a drive link: the real one opens a certificate-secured
// IPv6 link or scans the serial baud rates of a drive. Here OpenCom(true) only checks that
// IPV6Address is an IPv6 address (0, else -1) and opens nothing; OpenCom(false) opens the serial
// port ComPort at ComSpeed (or, with ComSpeed 0, at each standard rate in turn) and returns 0
// with ComSpeed set to the first rate at which the port opens, else -1. LocalizeProduct toggles
// the locate state that Locate shows ("Turn OFF" while locating, "Turn ON" otherwise).
using System;
using System.Net;
using System.Net.Sockets;

namespace ATVLib
{
    public class ATVDevice : Device
    {
        private static readonly int[] StandardRates = { 19200, 9600, 38400, 57600, 115200, 4800 };

        private System.IO.Ports.SerialPort serialPort;
        private bool opened;
        private bool locating;

        public ATVDevice(byte[] publicCert, byte[] privateCert)
        {
        }

        public string ComPort { get; set; }

        /// <summary>0 none, 1 even, 2 odd.</summary>
        public int ComParity { get; set; }

        public int ComDataBits { get; set; }

        public EStopBits ComStopBits { get; set; }

        /// <summary>0 asks OpenCom(false) to find the rate; it holds the rate found afterwards.</summary>
        public int ComSpeed { get; set; }

        public string IPV6Address { get; set; }

        public string InterfaceID { get; set; }

        public string Locate
        {
            get { return locating ? "Turn OFF" : "Turn ON"; }
        }

        public int OpenCom(bool ethernet)
        {
            if (ethernet)
            {
                IPAddress address;
                opened = IPAddress.TryParse(IPV6Address, out address) && address.AddressFamily == AddressFamily.InterNetworkV6;
                return opened ? 0 : -1;
            }

            int[] rates = ComSpeed != 0 ? new[] { ComSpeed } : StandardRates;
            foreach (int rate in rates)
            {
                var port = new System.IO.Ports.SerialPort(ComPort, rate,
                    ComParity == 1 ? System.IO.Ports.Parity.Even : ComParity == 2 ? System.IO.Ports.Parity.Odd : System.IO.Ports.Parity.None,
                    ComDataBits,
                    ComStopBits == EStopBits.Two ? System.IO.Ports.StopBits.Two : ComStopBits == EStopBits.OnePointFive ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One);
                try
                {
                    port.Open();
                    serialPort = port;
                    ComSpeed = rate;
                    opened = true;
                    return 0;
                }
                catch (Exception)
                {
                    port.Dispose();
                }
            }
            return -1;
        }

        public void CloseCom()
        {
            if (serialPort != null)
            {
                serialPort.Close();
                serialPort = null;
            }
            opened = false;
            locating = false;
        }

        public void LocalizeProduct(int mode)
        {
            if (opened)
                locating = !locating;
        }
    }
}
