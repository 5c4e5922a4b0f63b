// Stand-in for the Modbus TCP port of the maker's port library (CommunicationPorts), used by 022
// and 017. OpenPort connects a TcpClient to IPAddress:Port (IPv4, or IPv6 with an optional
// "%scope"). WriteData puts the MBAP header (transaction id, protocol 0, length, unit id) in front
// of "unit + PDU"; a reader thread reads each MBAP frame whole, however it is split over reads,
// strips the header and raises onDataReceived with "unit + PDU".
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using CommunicationPorts.PortDefinition;

namespace CommunicationPorts.TCPPort
{
    public class TCPPortManager : ComPort
    {
        private const int ConnectTimeout = 3000;

        private readonly object writeLock = new object();
        private TcpClient client;
        private NetworkStream stream;
        private Thread readerThread;
        private ushort transactionId;

        public string IPAddress { get; set; }

        public string Port { get; set; }

        public override bool OpenPort()
        {
            ClosePort();
            try
            {
                System.Net.IPAddress address = System.Net.IPAddress.Parse(IPAddress.Trim());
                TcpClient newClient = new TcpClient(address.AddressFamily);
                IAsyncResult connecting = newClient.BeginConnect(address, int.Parse(Port), null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(ConnectTimeout) || !newClient.Connected)
                {
                    newClient.Close();
                    return false;
                }
                newClient.EndConnect(connecting);
                newClient.NoDelay = true;
                client = newClient;
                stream = newClient.GetStream();
                readerThread = new Thread(ReadFrames) { IsBackground = true, Name = "TCPPortManager reader" };
                readerThread.Start(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool ClosePort()
        {
            TcpClient oldClient = client;
            client = null;
            stream = null;
            if (oldClient != null)
            {
                oldClient.Close();
            }
            return true;
        }

        public override bool WriteData(byte[] frame)
        {
            NetworkStream current = stream;
            if (current == null || frame == null || frame.Length == 0)
            {
                return false;
            }
            byte[] adu = new byte[6 + frame.Length];
            lock (writeLock)
            {
                transactionId++;
                adu[0] = (byte)(transactionId >> 8);
                adu[1] = (byte)transactionId;
                adu[4] = (byte)(frame.Length >> 8);
                adu[5] = (byte)frame.Length;
                frame.CopyTo(adu, 6);
                try
                {
                    current.Write(adu, 0, adu.Length);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void ReadFrames(object state)
        {
            NetworkStream input = (NetworkStream)state;
            byte[] header = new byte[6];
            try
            {
                while (ReadExactly(input, header, header.Length))
                {
                    int length = (header[4] << 8) | header[5];
                    byte[] frame = new byte[length];
                    if (!ReadExactly(input, frame, length))
                    {
                        break;
                    }
                    RaiseDataReceived(frame);
                }
            }
            catch (Exception)
            {
                // The port was closed or the peer went away: the reader ends.
            }
        }

        private static bool ReadExactly(Stream input, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = input.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }
    }
}
