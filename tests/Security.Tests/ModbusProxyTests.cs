using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALLATRA.Proxy;
using DALLATRA.Proxy.Interfaces;
using SchneiderElectric.ModbusStack.Message;
using StandIn;
using Xunit;

namespace Security.Tests
{
    /// <summary>016/020 Modbus master proxy over the ModbusStack stand-in, against the drive stand-in.</summary>
    public class ModbusProxyTests
    {
        /// <summary>
        /// Keeps every LogMessage call with its level. The level reported through GetLogLevel is
        /// fixed at construction.
        /// </summary>
        private class ListLogger : IModbusLoggerProxy
        {
            private readonly LogLevel level;
            public readonly List<(int Level, string Message)> Messages = new List<(int, string)>();

            public ListLogger(LogLevel level)
            {
                this.level = level;
            }

            public void LogMessage(int level, string message)
            {
                // The list itself is the lock, so concurrent adds cannot corrupt it.
                lock (Messages)
                {
                    Messages.Add((level, message));
                }
            }

            public LogLevel GetLogLevel()
            {
                return level;
            }
        }

        private static void WithProxy(Action<DriveStandIn, IModbusTcpProxy> test, IModbusLoggerProxy logger = null)
        {
            using (var drive = new DriveStandIn(registerCount: 1000, coilCount: 100))
            {
                drive.Start();
                IModbusTcpProxy proxy = ModbusCommProxyFactory.GetModbusTcpCommProxy(logger);
                try
                {
                    Assert.Equal(ErrCode.NETOBJ_SUCCESS, proxy.Connect("127.0.0.1", drive.Port, 1, 2000));
                    test(drive, proxy);
                }
                finally
                {
                    proxy.Close();
                }
            }
        }

        [Fact]
        public void Registers_WrittenThenRead()
        {
            WithProxy((drive, proxy) =>
            {
                // Registers 10 to 12 get 1, 2 and 0xFFFF, and register 13 gets 4, so the four-word
                // read from 10 sees all of them in order.
                Assert.Equal(0, proxy.WriteMultipleRegister(1, 10, 3, new ushort[] { 1, 2, 0xFFFF }, out int exceptionCode));
                Assert.Equal(0, proxy.WriteSingleRegister(1, 13, 4, out exceptionCode));
                Assert.Equal(0, proxy.ReadHoldingRegisters(1, 10, 4, out ushort[] data, out exceptionCode));
                Assert.Equal(new ushort[] { 1, 2, 0xFFFF, 4 }, data);
                Assert.Equal(0, proxy.ReadInputRegisters(1, 12, 1, out data, out exceptionCode));
                Assert.Equal(new ushort[] { 0xFFFF }, data);
            });
        }

        [Fact]
        public void MaskWriteAndReadWriteRegisters_ChangeTheRegisters()
        {
            WithProxy((drive, proxy) =>
            {
                drive.Registers[5] = 0x12;
                // A mask write gives (current AND and-mask) OR (or-mask AND NOT and-mask): (0x12 &
                // 0xF2) | (0x25 & 0x0D) = 0x12 | 0x05 = 0x17. The echo repeats the address and
                // both masks.
                Assert.Equal(0, proxy.MaskWriteRegister(1, 5, 0xF2, 0x25, out MaskWriteRegisterResponse echo, out int exceptionCode));
                Assert.Equal(0x17, drive.Registers[5]);
                Assert.Equal((5, 0xF2, 0x25), (echo.StartAddress, echo.AndMask, echo.OrMask));
                // the write goes first, so the overlapping read sees the new values
                Assert.Equal(0, proxy.ReadWriteRegister(1, 4, 3, 6, 2, new ushort[] { 7, 8 }, out ushort[] data, out exceptionCode));
                // Reads 3 registers from 4 and writes 7 and 8 to registers 6 and 7. Register 4 is
                // still 0, register 5 holds 0x17 from the mask write, and register 6 already holds
                // the new 7.
                Assert.Equal(new ushort[] { 0, 0x17, 7 }, data);
                Assert.Equal(8, drive.Registers[7]);
            });
        }

        [Fact]
        public void Coils_WrittenThenRead()
        {
            WithProxy((drive, proxy) =>
            {
                // Ten coils from 3 to 12 are written, and then coil 4 is set on its own, which
                // turns the second entry true.
                bool[] pattern = { true, false, true, true, false, false, false, false, true, true };
                Assert.Equal(0, proxy.WriteMultipleCoils(1, 3, pattern.Length, pattern, out int exceptionCode));
                Assert.Equal(0, proxy.WriteSingleCoil(1, 4, true, out exceptionCode));
                Assert.Equal(0, proxy.ReadCoils(1, 3, 10, out bool[] data, out exceptionCode));
                Assert.Equal(new[] { true, true, true, true, false, false, false, false, true, true }, data);
                Assert.Equal(0, proxy.ReadDiscretInputs(1, 11, 2, out data, out exceptionCode));
                Assert.Equal(new[] { true, true }, data);
            });
        }

        [Fact]
        public void DeviceIdentification_BasicStreamAndOneObject()
        {
            WithProxy((drive, proxy) =>
            {
                // Read code 1 is the basic stream from object 0 and yields exactly objects 0, 1
                // and 2. Read code 4 yields only the single object asked for.
                Assert.Equal(0, proxy.ReadDeviceIdentification(1, 1, 0, out ReadDeviceIdentificationResponse response, out int exceptionCode));
                Assert.Equal(new byte[] { 0, 1, 2 }, response.Objects.Keys.ToArray());
                Assert.Equal(drive.Identification[0], Encoding.ASCII.GetString(response.Objects[0]));
                Assert.Equal(0, proxy.ReadDeviceIdentification(1, 4, 5, out response, out exceptionCode));
                Assert.Equal(drive.Identification[5], Encoding.ASCII.GetString(response.Objects.Single().Value));
                // For object 0x90 the call returns 9 with exception code 2 instead of a response.
                Assert.Equal(9, proxy.ReadDeviceIdentification(1, 4, 0x90, out response, out exceptionCode));
                Assert.Equal(2, exceptionCode);
            });
        }

        [Fact]
        public void ExceptionReply_GivesStatus9AndTheCode()
        {
            WithProxy((drive, proxy) =>
            {
                Assert.Equal(ErrCode.NETOBJ_MODBUS_EXCEPTION, proxy.ReadHoldingRegisters(1, 999, 2, out ushort[] data, out int exceptionCode));
                Assert.Equal(DriveStandIn.IllegalDataAddress, exceptionCode);
                Assert.Null(data);
            });
        }

        [Fact]
        public void RawPdus_ReplyExceptionAndUnconfirmed()
        {
            WithProxy((drive, proxy) =>
            {
                drive.Registers[20] = 0x0102;
                // Raw PDUs start at the function code, without unit id or TCP header. Function 3
                // at address 20 for 1 register returns 3, byte count 2, then 0x0102 high byte
                // first.
                Assert.Equal(0, proxy.SendRequest(1, new byte[] { 3, 0, 20, 0, 1 }, out byte[] rsp, out int exceptionCode));
                Assert.Equal(new byte[] { 3, 2, 1, 2 }, rsp);
                // An exception reply still hands back its PDU, with 0x80 added to the function
                // code (0x41 becomes 0xC1) and the exception code after it.
                Assert.Equal(ErrCode.NETOBJ_MODBUS_EXCEPTION, proxy.SendPrivateRequest(1, new byte[] { 0x41, 1 }, out rsp, out exceptionCode));
                Assert.Equal(new byte[] { 0xC1, 1 }, rsp);
                Assert.Equal(1, exceptionCode);
                // The unconfirmed write of 9 to register 21 returns without waiting for the reply,
                // so the register is polled for up to 3 s instead of being checked at once.
                Assert.Equal(0, proxy.SendUnconfirmedRequest(1, new byte[] { 6, 0, 21, 0, 9 }, out exceptionCode));
                var wait = Stopwatch.StartNew();
                while (drive.Registers[21] != 9 && wait.ElapsedMilliseconds < 3000)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal(9, drive.Registers[21]);
                // the unread reply to the unconfirmed request is skipped by its transaction id
                Assert.Equal(0, proxy.ReadHoldingRegisters(1, 20, 1, out ushort[] data, out exceptionCode));
                Assert.Equal(new ushort[] { 0x0102 }, data);
            });
        }

        [Fact]
        public void MuteDevice_GivesTimeout()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The thread accepts the connection but never reads or replies, so every request meets
            // silence.
            Socket accepted = null;
            var mute = new Thread(() => { try { accepted = listener.AcceptSocket(); } catch (SocketException) { } }) { IsBackground = true };
            mute.Start();
            IModbusTcpProxy proxy = ModbusCommProxyFactory.GetModbusTcpCommProxy(null);
            try
            {
                Assert.Equal(0, proxy.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1, 2000));
                // The 300 ms read timeout makes the read fail quickly with NETOBJ_TIMEOUT.
                Assert.Equal(0, proxy.SetReadTimeout(300));
                Assert.Equal(ErrCode.NETOBJ_TIMEOUT, proxy.ReadHoldingRegisters(1, 0, 1, out ushort[] data, out int exceptionCode));
            }
            finally
            {
                // The proxy is closed and the listener stopped before the join, so AcceptSocket
                // ends with SocketException if it was still waiting. The accepted socket is closed
                // last.
                proxy.Close();
                listener.Stop();
                mute.Join(2000);
                accepted?.Close();
            }
        }

        [Fact]
        public void ConnectRefused_Gives5_AndRequestsWithoutConnectionGive6()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port is released again, so nothing listens there and the connect is refused.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            IModbusTcpProxy proxy = ModbusCommProxyFactory.GetModbusTcpCommProxy(null);
            Assert.Equal(ErrCode.NETOBJ_CONNECTION_ERROR, proxy.Connect("127.0.0.1", port, 1, 1000));
            // A request on a proxy whose connect failed gives NETOBJ_INCORRECT_PARAMETER.
            Assert.Equal(ErrCode.NETOBJ_INCORRECT_PARAMETER, proxy.ReadHoldingRegisters(1, 0, 1, out ushort[] data, out int exceptionCode));
            // The one-argument Connect gives NETOBJ_ERROR for a string that is not an address.
            Assert.Equal(ErrCode.NETOBJ_ERROR, proxy.Connect("not-an-address"));
        }

        [Fact]
        public void DroppedLink_IsRebuiltOnTheNextConnect_AndLoggedAsError()
        {
            var logger = new ListLogger(LogLevel.Error);
            WithProxy((drive, proxy) =>
            {
                Assert.Equal(0, proxy.ReadHoldingRegisters(1, 0, 1, out ushort[] data, out int exceptionCode));
                drive.DropConnections();
                Assert.Equal(ErrCode.NETOBJ_CONNECTION_RESETED, proxy.ReadHoldingRegisters(1, 0, 1, out data, out exceptionCode));
                Assert.Equal(0, proxy.Connect("127.0.0.1", drive.Port, 1, 2000));
                Assert.Equal(0, proxy.ReadHoldingRegisters(1, 0, 1, out data, out exceptionCode));
            }, logger);
            // At Error level exactly one message arrives over the whole session, and it carries
            // Error; the successful connects and reads add nothing.
            Assert.Equal((int)LogLevel.Error, logger.Messages.Single().Level);
        }

        [Fact]
        public void TraceLogger_GetsEveryFrame()
        {
            var logger = new ListLogger(LogLevel.Trace);
            WithProxy((drive, proxy) =>
            {
                Assert.Equal(0, proxy.ReadHoldingRegisters(1, 3, 1, out ushort[] data, out int exceptionCode));
            }, logger);
            Assert.Equal(new[] { ((int)LogLevel.Trace, "Tx unit 1: 03 00 03 00 01"), ((int)LogLevel.Trace, "Rx unit 1: 03 02 00 00") }, logger.Messages);
        }

        [Fact]
        public void DriverConfiguration_TcpStoresIt_SerialNeedsAPort()
        {
            IModbusTcpProxy tcp = ModbusCommProxyFactory.GetModbusTcpCommProxy(null);
            // A new TCP proxy reports a default driver string, and SetModbusDriverConf replaces it
            // as stored text.
            Assert.Equal(0, tcp.GetModbusDriverConf(out string conf));
            Assert.Equal("MBS:COM1,19200,E,8,1,3000,,,,,,,,,", conf);
            Assert.Equal(0, tcp.SetModbusDriverConf("MBS:COM2,9600,N,8,1,1000,,,,,,,,,"));
            tcp.GetModbusDriverConf(out conf);
            Assert.Equal("MBS:COM2,9600,N,8,1,1000,,,,,,,,,", conf);
            // On this never-connected proxy SetReadTimeout returns 4, while the connected proxy in
            // MuteDevice_GivesTimeout got 0.
            Assert.Equal(4, tcp.SetReadTimeout(100));

            IModbusSerialProxy serial = ModbusCommProxyFactory.GetModbusSerialCommProxy(null);
            // The port name matches no device, so the serial Connect fails, and requests then fail
            // as on the unconnected TCP proxy.
            var setting = new SerialConnectionSetting { ComPort = "/dev/ttyS-none", BaudRate = "19200", Timeout = "500", Parity = "E", DataBits = "8", StopBits = "1" };
            Assert.Equal(ErrCode.NETOBJ_CONNECTION_ERROR, serial.Connect(1, setting));
            Assert.Equal(ErrCode.NETOBJ_INCORRECT_PARAMETER, serial.ReadHoldingRegisters(1, 0, 1, out ushort[] data, out int exceptionCode));
            serial.GetModbusDriverConf(out conf);
            Assert.Equal("MBS:COM1,19200,E,8,1,3000,,,,,,,,,", conf);
            // The string without the MBS: prefix gives 4, the empty string gives 6, and the
            // default read just before is what these calls are compared against.
            Assert.Equal(4, serial.SetModbusDriverConf("COM3,9600,N,8,1,1000"));
            Assert.Equal(6, serial.SetModbusDriverConf(""));
            // Close on a serial proxy that never connected returns 0.
            Assert.Equal(0, serial.Close());
        }
    }
}
