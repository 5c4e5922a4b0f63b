/*
 * Builds a master-mode ModbusManager, registers the polling service both as a local service and as
 * the alternate server, makes a TCP port the active port and opens it. It then sends one
 * read-holding-registers request (function 3) through the local client and decodes the reply. The
 * request is sent only after the port has opened, and the port is closed before anything is
 * printed.
 */
using System;
using CommunicationPorts.TCPPort;
using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusServices;
using ModbusProtocol.ModbusServices.Polling;

namespace Examples
{
    /// <summary>
    /// The Modbus frame router (022) as its host (017) builds it: a master-mode manager with the
    /// polling service, a TCP port made active and opened, and one register read sent through the
    /// local client.
    /// </summary>
    internal static class RouterExamples
    {
        // router <host> <port> read <adr> <n>
        public static int Router(string[] args)
        {
            // Exactly five arguments are accepted, and read is the only operation.
            if (args.Length != 5 || args[2] != "read")
            {
                Console.Error.WriteLine("usage: router <host> <port> read <adr> <n>");
                return 2;
            }
            ushort address = ushort.Parse(args[3]);
            ushort count = ushort.Parse(args[4]);

            var manager = new ModbusManager(true);
            var pollingSvc = new ModbusPolling(manager.ModbusLocalClient);
            manager.ModbusLocalServer.RegisterNewLocalService(pollingSvc);
            manager.RegisterAlternateMbuServer(pollingSvc);

            var port = new TCPPortManager { IPAddress = args[0], Port = args[1] };
            manager.SetComPortAsActive(port);
            if (!port.OpenPort())
            {
                Console.Error.WriteLine("cannot open the port " + args[0] + ":" + args[1]);
                return 1;
            }

            // Byte 0 is overwritten with the client's Modbus address (248).
            var message = new ModbusMessage
            {
                Request = new byte[] { 0, 3, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count },
            };
            // The message is passed by ref, and message.Response is read afterwards; null there is
            // treated as no reply.
            manager.ModbusLocalClient.ExecuteCommunicationMessage(ref message);
            port.ClosePort();

            Console.WriteLine("request:    " + ModbusLocalClient.ByteArrayToString(message.Request));
            Console.WriteLine("reply:      " + (message.Response == null ? "none" : ModbusLocalClient.ByteArrayToString(message.Response)));
            // The reply is laid out as address, function, byte count, then the registers high byte
            // first. For example, 248 3 4 0 10 1 2 gives register adr = 10 and register adr+1 =
            // 258.
            if (message.Response != null && message.Response.Length > 3 && message.Response[1] == 3)
            {
                // Both bounds guard against short frames: i + 1 must stay below the byte count,
                // and 4 + i must stay below the actual reply length, so a count larger than the
                // frame stops at the data present.
                for (int i = 0; i + 1 < message.Response[2] && 4 + i < message.Response.Length; i += 2)
                {
                    Console.WriteLine("register {0}: {1}", address + i / 2, (message.Response[3 + i] << 8) | message.Response[4 + i]);
                }
            }
            Console.WriteLine("frames in:  " + manager.ModbusRemoteClient.InFrameCount);
            Console.WriteLine("frames out: " + manager.ModbusRemoteClient.OutFrameCount);
            // Any reply gives exit 0, including one with a function byte other than 3, which is
            // printed but not decoded.
            return message.Response != null ? 0 : 1;
        }
    }
}
