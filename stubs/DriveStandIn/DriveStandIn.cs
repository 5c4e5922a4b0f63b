// Stand-in for a drive (a device) on Modbus TCP. It listens on 127.0.0.1 (and ::1 when asked)
// only, reads each request (MBAP header, then the rest), answers from the drive's state and sends
// each reply in one write. The state is public so tests and other stand-in files can use it:
// a table of 16-bit holding registers (also served as input registers), a table of coils (also
// served as discrete inputs), the drive objects of the drive services (IP settings of interfaces
// 1 and 2), the identification objects, a security flag, a locate counter and a clock.
// A function code is added with one "case" line in Dispatch and a partial-class file
// DriveStandIn.<Topic>.cs holding its method. Unserved codes get exception 01, addresses outside
// the tables exception 02.
//
// Command line: DriveStandIn.exe <port> [<register file>] [-6] [-t <seconds>] [-p <hex>]...
//   port 0 takes any free port; the port taken is printed. The register file holds lines
//   "<address> <value>" (decimal or 0x hex, # starts a comment). -6 also listens on ::1.
//   -t stops after that many seconds; otherwise it stops on Enter (or when killed).
//   -p holds a request ("unit + PDU" in hex) for the PC, sent in the reply to a poll (FC 105).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandIn
{
    public partial class DriveStandIn : IDisposable
    {
        public const byte IllegalFunction = 0x01;
        public const byte IllegalDataAddress = 0x02;
        public const byte IllegalDataValue = 0x03;

        /// <summary>Holding registers (FC 3, 4, 6, 16, 22, 23).</summary>
        public ushort[] Registers { get; }
        /// <summary>Coils (FC 1, 2, 5, 15).</summary>
        public bool[] Coils { get; }
        /// <summary>Drive objects by object id, read and written by the drive services (FC 51).</summary>
        public Dictionary<ushort, byte[]> Objects { get; } = new Dictionary<ushort, byte[]>();
        /// <summary>Device identification objects by object id (FC 43, MEI 14).</summary>
        public SortedDictionary<byte, string> Identification { get; } = new SortedDictionary<byte, string>();
        /// <summary>The flag FC 0x53 reports.</summary>
        public bool SecurityEnabled { get; set; }
        /// <summary>How often the drive was asked to locate itself (blink).</summary>
        public int LocateCount { get; set; }
        /// <summary>Held while a request is answered; take it to change the state from outside.</summary>
        public object Sync { get; } = new object();

        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile bool running;

        public int Port { get; private set; }

        public DriveStandIn(int registerCount = 0x10000, int coilCount = 0x4000)
        {
            Registers = new ushort[registerCount];
            Coils = new bool[coilCount];
            InitObjects();
            InitIdentification();
            SetClock(DateTime.Now);
        }

        /// <summary>Listens on 127.0.0.1 (and ::1 when ipv6) at port (0 = any free port).</summary>
        public void Start(int port = 0, bool ipv6 = false)
        {
            running = true;
            var v4 = new TcpListener(IPAddress.Loopback, port);
            v4.Start();
            Port = ((IPEndPoint)v4.LocalEndpoint).Port;
            listeners.Add(v4);
            if (ipv6)
            {
                var v6 = new TcpListener(IPAddress.IPv6Loopback, Port);
                v6.Start();
                listeners.Add(v6);
            }
            foreach (var listener in listeners)
            {
                var l = listener;
                new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "DriveStandIn accept" }.Start();
            }
        }

        public void Stop()
        {
            running = false;
            foreach (var listener in listeners)
            {
                listener.Stop();
            }
            listeners.Clear();
            DropConnections();
        }

        /// <summary>Closes the open connections (the drive drops its links); it keeps listening.</summary>
        public void DropConnections()
        {
            lock (clients)
            {
                foreach (var client in clients)
                {
                    client.Close();
                }
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Sets registers from lines "&lt;address&gt; &lt;value&gt;" (decimal or 0x hex; # starts a comment).</summary>
        public void LoadRegisters(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Split('#')[0].Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                string[] parts = text.Split(new[] { ' ', '\t', '=', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                Registers[ParseNumber(parts[0])] = (ushort)ParseNumber(parts[1]);
            }
        }

        private static int ParseNumber(string s)
        {
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(s, CultureInfo.InvariantCulture);
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "DriveStandIn connection" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (running && ReadAll(stream, header, 7))
                {
                    int length = (header[4] << 8) | header[5];
                    if (length < 2)
                    {
                        break;
                    }
                    byte[] pdu = new byte[length - 1];
                    if (!ReadAll(stream, pdu, pdu.Length))
                    {
                        break;
                    }
                    byte[] reply;
                    lock (Sync)
                    {
                        try
                        {
                            reply = Dispatch(pdu);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            // a request too short for its function code
                            reply = Exception(pdu[0], IllegalDataValue);
                        }
                    }
                    if (reply == null)
                    {
                        continue;
                    }
                    // MBAP with the request's transaction id, then unit and reply PDU, in one write.
                    byte[] frame = new byte[7 + reply.Length];
                    frame[0] = header[0];
                    frame[1] = header[1];
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    Array.Copy(reply, 0, frame, 7, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                // the peer went away or the link was dropped
            }
            finally
            {
                client.Close();
                lock (clients)
                {
                    clients.Remove(client);
                }
            }
        }

        private static bool ReadAll(NetworkStream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }

        /// <summary>
        /// Answers one request PDU (function code first) with the reply PDU, or null for no reply.
        /// One line per function code.
        /// </summary>
        public byte[] Dispatch(byte[] pdu)
        {
            switch (pdu[0])
            {
                case 1: return ReadBits(pdu);
                case 2: return ReadBits(pdu);
                case 3: return ReadRegisters(pdu);
                case 4: return ReadRegisters(pdu);
                case 5: return WriteSingleCoil(pdu);
                case 6: return WriteSingleRegister(pdu);
                case 15: return WriteMultipleCoils(pdu);
                case 16: return WriteMultipleRegisters(pdu);
                case 22: return MaskWriteRegister(pdu);
                case 23: return ReadWriteMultipleRegisters(pdu);
                case 43: return EncapsulatedInterface(pdu);
                case 51: return DriveService(pdu);
                case 68: return KeypadLink(pdu);
                case 83: return CheckSecurity(pdu);
                case 105: return Poll(pdu);
                default: return Exception(pdu[0], IllegalFunction);
            }
        }

        /// <summary>Exception reply: the function code with its high bit set, then the code.</summary>
        public static byte[] Exception(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }

        public static ushort Word(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        public static void PutWord(List<byte> data, int value)
        {
            data.Add((byte)(value >> 8));
            data.Add((byte)value);
        }

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DriveStandIn.exe <port> [<register file>] [-6] [-t <seconds>] [-p <hex request for the PC>]...");
                return 2;
            }
            int port = int.Parse(args[0], CultureInfo.InvariantCulture);
            bool ipv6 = false;
            int seconds = 0;
            string registerFile = null;
            var pollRequests = new List<byte[]>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "-6")
                {
                    ipv6 = true;
                }
                else if (args[i] == "-p" && i + 1 < args.Length)
                {
                    pollRequests.Add(ParseHex(args[++i]));
                }
                else if (args[i] == "-t" && i + 1 < args.Length)
                {
                    seconds = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else
                {
                    registerFile = args[i];
                }
            }
            using (var drive = new DriveStandIn())
            {
                if (registerFile != null)
                {
                    drive.LoadRegisters(registerFile);
                }
                pollRequests.ForEach(drive.PollRequests.Enqueue);
                drive.Start(port, ipv6);
                Console.WriteLine("DriveStandIn listening on 127.0.0.1{0} port {1}", ipv6 ? " and ::1" : "", drive.Port);
                Console.Out.Flush();
                if (seconds > 0)
                {
                    Thread.Sleep(seconds * 1000);
                }
                else if (Console.In.ReadLine() == null)
                {
                    // no console: run until killed
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
