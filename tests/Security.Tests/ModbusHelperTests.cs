using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ModbusHelper;
using StandIn;
using Xunit;

namespace Security.Tests
{
    /// <summary>007 ModbusHelper jobs against the drive stand-in on a free loopback port.</summary>
    public class ModbusHelperTests
    {
        /// <summary>
        /// Opens a new client for exactly one request and closes it in finally, so the socket is
        /// released even when SendRequest throws. A test that needs several requests on one client
        /// builds the client itself.
        /// </summary>
        private static ModbusRequest.EResult Send(DriveStandIn drive, ModbusRequest request)
        {
            var client = new ModbusClient("127.0.0.1", (ushort)drive.Port);
            try
            {
                return client.SendRequest(request);
            }
            finally
            {
                client.Close();
            }
        }

        [Fact]
        public void ReadNWords_GivesTheDriveRegisters()
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                // The registers are filled before the request, so the read can only pass by
                // returning these two values in address order.
                drive.Registers[3201] = 0x1234;
                drive.Registers[3202] = 7;
                var read = new ModbusRequestReadNWords(248, 3201, 2);
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, read));
                Assert.Equal(new ushort[] { 0x1234, 7 }, read.Values);
            }
        }

        [Fact]
        public void WriteNWords_SetsTheDriveRegisters()
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                // The values cover the lowest bit, the top bit alone and all 16 bits, so both sign
                // handling and byte order show in the register check.
                var write = new ModbusRequestWriteNWords(248, 100, 3, new ushort[] { 1, 0x8000, 65535 });
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, write));
                Assert.Equal(new ushort[] { 1, 0x8000, 65535 }, new[] { drive.Registers[100], drive.Registers[101], drive.Registers[102] });
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void WriteIP_ThenReadIP_GivesTheSettingsBack(int interfaceId)
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                // Interface 1 uses the IP classes and interface 2 the OptIP classes. Both writes
                // carry the same addresses, so one assertion covers both cases.
                ModbusRequest write = interfaceId == 1
                    ? (ModbusRequest)new ModbusRequestWriteIP(248, 1, "10.0.0.5", "255.255.255.0", "10.0.0.1")
                    : new ModbusRequestWriteOptIP(248, 1, "10.0.0.5", "255.255.255.0", "10.0.0.1");
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, write));
                string ip, mask, gateway;
                byte mode;
                if (interfaceId == 1)
                {
                    var read = new ModbusRequestReadIP(248, 1);
                    Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, read));
                    (mode, ip, mask, gateway) = (read.Mode, read.IP, read.Mask, read.Gateway);
                }
                else
                {
                    var read = new ModbusRequestReadOptIP(248, 2);
                    Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, read));
                    (mode, ip, mask, gateway) = (read.Mode, read.IP, read.Mask, read.Gateway);
                }
                Assert.Equal((1, "10.0.0.5", "255.255.255.0", "10.0.0.1"), (mode, ip, mask, gateway));
                // the other interface keeps its own settings
                ushort other = (ushort)(DriveStandIn.IpSettingsObject + 3 - interfaceId);
                // The other interface's object is IpSettingsObject + 3 - interfaceId: interface 1
                // gives IpSettingsObject + 2 and interface 2 gives IpSettingsObject + 1. A fresh
                // DriveStandIn supplies the untouched contents to compare with.
                Assert.Equal(new DriveStandIn().Objects[other], drive.Objects[other]);
            }
        }

        [Fact]
        public void WriteIP_WithAnInvalidAddress_SendsNothing()
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                // The last octet of the address is 256, above the 255 an IPv4 octet allows. The
                // client reports E_TIMEOUT, and byte 1 of interface 1's settings object must still
                // read 127.
                var write = new ModbusRequestWriteIP(248, 1, "10.0.0.256", "255.255.255.0", "10.0.0.1");
                Assert.Equal(ModbusRequest.EResult.E_TIMEOUT, Send(drive, write));
                Assert.Equal(127, drive.Objects[DriveStandIn.IpSettingsObject + 1][1]);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CheckSecurity_ReportsTheDriveFlag(bool enabled)
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                // The flag is set after Start, so the reply reflects its value at the time of the
                // request.
                drive.SecurityEnabled = enabled;
                var check = new ModbusRequestCheckSecurity(248, 1);
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, check));
                Assert.Equal(enabled, check.SecurityEnabled);
            }
        }

        [Fact]
        public void Localize_DriveAndTeSys_ReachTheDrive()
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, new ModbusRequestLocalize(248)));
                // The first localize is seen through LocateCount, and the second only through the
                // value 8 it leaves in register 0x2137.
                Assert.Equal(1, drive.LocateCount);
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, new ModbusTeSysRequestLocalize(248)));
                Assert.Equal(8, drive.Registers[0x2137]);
            }
        }

        [Fact]
        public void WriteDateTime_ThenReadDateTime_GivesTheTimeBack()
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                // The arguments are year 24, month 2, day 29 and 15:41:57. The formatted strings
                // give a four-digit year in day/month/year order, and hour 15 on a 12-hour clock
                // as 03 PM.
                var write = new ModbusRequestWriteDateTime(248, 24, 2, 29, 15, 41, 57);
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, write));
                var read = new ModbusRequestReadDateTime(248);
                Assert.Equal(ModbusRequest.EResult.E_OK, Send(drive, read));
                Assert.Equal(("29/02/2024", "03:41:57 PM"), (read.DateAndTimeInfo.Date, read.DateAndTimeInfo.Time));
                // The write request also exposes the time it sent, formatted the same way as the
                // read.
                Assert.Equal(("29/02/2024", "03:41:57 PM"), (write.DateAndTimeInfo.Date, write.DateAndTimeInfo.Time));
            }
        }

        [Fact]
        public void HexDumps_ShowTheFramesSentAndReceived()
        {
            using (var drive = new DriveStandIn())
            {
                drive.Start();
                drive.SecurityEnabled = true;
                var check = new ModbusRequestCheckSecurity(1, 1);
                Send(drive, check);
                // The Tx dump starts with the six-byte Modbus TCP header, whose length 0x10 counts
                // the 16 bytes from the unit id on. The Rx dump starts at the unit id. Both end
                // with a space after the last byte.
                Assert.Equal("Tx: 00 00 00 00 00 10 01 53 17 01 01 09 00 01 01 04 FF FF FF FF 01 DB ", check.GetRequestSr());
                Assert.Equal("Rx: 01 53 17 01 01 09 00 01 01 04 FF FF FF FF 01 DB 01 ", check.GetResponseStr());
            }
        }

        [Fact]
        public void ExceptionReply_GivesEExceptionAndItsCode()
        {
            using (var drive = new DriveStandIn(registerCount: 1000))
            {
                drive.Start();
                var read = new ModbusRequestReadNWords(248, 999, 2);
                Assert.Equal(ModbusRequest.EResult.E_EXCEPTION, Send(drive, read));
                Assert.Equal(DriveStandIn.IllegalDataAddress, read.ErroCode);
            }
        }

        [Fact]
        public void WriteNWords_WithAMismatchedEcho_IsNotWellFormed()
        {
            // a device that echoes another address: unit 10 (fc) 00 65 (adr 101) 00 01
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which the client reads back from
            // LocalEndpoint.
            listener.Start();
            var device = new Thread(() =>
            {
                using (var socket = listener.AcceptSocket())
                {
                    // The receive timeout keeps the device thread from blocking for good if no
                    // request arrives. The request bytes are read and ignored.
                    socket.ReceiveTimeout = 5000;
                    socket.Receive(new byte[256]);
                    // The reply repeats function 0x10 and count 1 but gives address 101 while the
                    // request wrote at 100, so the client has to compare the echoed address and
                    // not only the function code.
                    socket.Send(new byte[] { 0, 0, 0, 0, 0, 6, 248, 0x10, 0, 101, 0, 1 });
                }
            }) { IsBackground = true };
            device.Start();
            try
            {
                var client = new ModbusClient("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.Equal(ModbusRequest.EResult.E_NOTWELLFORMED, client.SendRequest(new ModbusRequestWriteNWords(248, 100, 1, new ushort[] { 5 })));
            }
            finally
            {
                // Waits up to 5 s for the device thread before stopping the listener. IsBackground
                // keeps a stuck thread from holding the test process open.
                device.Join(5000);
                listener.Stop();
            }
        }

        [Fact]
        public void ReadNWords_AfterATimeout_IsNotAnsweredByTheLateReply()
        {
            // a device that answers the first read with 1 only once the client has given up on it, and later reads with 2
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = new Thread(() =>
            {
                // value is 1 only for the first request received and grows by one per request.
                byte value = 1;
                try
                {
                    // Connections are accepted one after another, so a client that reconnects is
                    // served on the new socket. listener.Stop in finally makes AcceptSocket throw
                    // SocketException, which ends the thread.
                    while (true)
                    {
                        using (var socket = listener.AcceptSocket())
                        {
                            socket.ReceiveTimeout = 5000;
                            while (socket.Receive(new byte[256]) > 0)
                            {
                                // the late answer waits for the next request on this connection, or for its close
                                while (value == 1 && !socket.Poll(100000, SelectMode.SelectRead))
                                {
                                }
                                // After the first request, Poll returns either because more bytes
                                // arrived or because the peer closed. Only the first case has
                                // bytes Available and sends the value-1 reply. On a close nothing
                                // is sent, and value still becomes 2 for the next connection.
                                if (value > 1 || socket.Available > 0)
                                {
                                    // A read-holding-registers reply with byte count 2 and the
                                    // register value 0x00 value; every reply from this device has
                                    // transaction id 0.
                                    socket.Send(new byte[] { 0, 0, 0, 0, 0, 5, 248, 3, 2, 0, value });
                                }
                                value++;
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true };
            device.Start();
            var client = new ModbusClient("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                // The client gives up on the first read while the device is still holding back its
                // answer.
                Assert.Equal(ModbusRequest.EResult.E_TIMEOUT, client.SendRequest(new ModbusRequestReadNWords(248, 0, 1)));
                var read = new ModbusRequestReadNWords(248, 0, 1);
                // The second read must yield 2, so the late value-1 reply is not taken as its
                // answer.
                Assert.Equal(ModbusRequest.EResult.E_OK, client.SendRequest(read));
                Assert.Equal(new ushort[] { 2 }, read.Values);
            }
            finally
            {
                client.Close();
                listener.Stop();
                device.Join(5000);
            }
        }

        [Fact]
        public void NoServerListening_GivesETimeout()
        {
            // Binding port 0 and stopping again gives a port with nothing listening. The connect
            // is refused, the client reports E_TIMEOUT and Values stays null.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var read = new ModbusRequestReadNWords(248, 0, 1);
            Assert.Equal(ModbusRequest.EResult.E_TIMEOUT, new ModbusClient("127.0.0.1", port).SendRequest(read));
            Assert.Null(read.Values);
        }
    }
}
