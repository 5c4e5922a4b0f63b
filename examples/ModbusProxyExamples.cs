/*
 * Drives the Modbus TCP master proxy from the command line. It gets the proxy from the factory
 * with a logger that prints every message, connects to the slave, runs the one service named by
 * the verb, and prints the status, exception code and values. The connection is opened before the
 * verb is checked, so an unknown verb still connects and then closes before usage is printed. Each
 * service returns an int status that is compared with ErrCode.NETOBJ_SUCCESS and reports the
 * device exception through an out parameter; the exit code is 0 only when that status is success.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DALLATRA.Proxy;
using DALLATRA.Proxy.Interfaces;
using SchneiderElectric.ModbusStack.Message;

namespace Examples
{
    /// <summary>
    /// 016/020 Modbus master proxy: the host's part. Gets the TCP proxy from ModbusCommProxyFactory
    /// with a console logger, connects, runs one service and prints status, exception code and
    /// values.
    /// </summary>
    internal static class ModbusProxyExamples
    {
        private const string Usage = "usage: proxy <ip> <port> <slave> read-holding <adr> <n> | write-multiple <adr> <v1,v2,...> | read-coils <adr> <n> | device-id [<code> [<object>]] | raw <hex pdu>";

        /// <summary>Prints what the proxy logs (frames at Trace, failures at Error).</summary>
        private class ConsoleLogger : IModbusLoggerProxy
        {
            public void LogMessage(int level, string message)
            {
                // The int level is cast to LogLevel only for printing; a value with no enum member
                // prints as its number.
                Console.WriteLine("[{0}] {1}", (LogLevel)level, message);
            }

            public LogLevel GetLogLevel()
            {
                return LogLevel.Trace;
            }
        }

        public static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            byte slave = byte.Parse(args[2], CultureInfo.InvariantCulture);
            string[] a = args.Skip(4).ToArray();
            IModbusTcpProxy proxy = ModbusCommProxyFactory.GetModbusTcpCommProxy(new ConsoleLogger());
            // The slave id is given to Connect here and again to every service call below.
            int status = proxy.Connect(args[0], int.Parse(args[1], CultureInfo.InvariantCulture), slave, 1500);
            Console.WriteLine("connect: {0}", status);
            if (status != ErrCode.NETOBJ_SUCCESS)
            {
                return 1;
            }
            // Left unassigned on purpose: each service case sets it through its out parameter and
            // the default case returns, so it is definitely assigned before it is printed.
            int exceptionCode;
            // Stays empty for write-multiple, and whenever a service hands back a null result.
            string values = string.Empty;
            switch (args[3])
            {
                case "read-holding":
                    status = proxy.ReadHoldingRegisters(slave, ushort.Parse(a[0]), ushort.Parse(a[1]), out ushort[] registers, out exceptionCode);
                    values = registers == null ? string.Empty : string.Join(",", registers);
                    break;
                case "write-multiple":
                    ushort[] words = a[1].Split(',').Select(ushort.Parse).ToArray();
                    status = proxy.WriteMultipleRegister(slave, ushort.Parse(a[0]), words.Length, words, out exceptionCode);
                    break;
                case "read-coils":
                    status = proxy.ReadCoils(slave, ushort.Parse(a[0]), ushort.Parse(a[1]), out bool[] coils, out exceptionCode);
                    // Coils print as 1 or 0, so {true, false, true} becomes "1,0,1".
                    values = coils == null ? string.Empty : string.Join(",", coils.Select(c => c ? 1 : 0));
                    break;
                case "device-id":
                    // With no arguments the defaults are code 1 and object 0; one argument sets
                    // only the code.
                    byte code = a.Length > 0 ? byte.Parse(a[0]) : (byte)1;
                    byte objectId = a.Length > 1 ? byte.Parse(a[1]) : (byte)0;
                    status = proxy.ReadDeviceIdentification(slave, code, objectId, out ReadDeviceIdentificationResponse id, out exceptionCode);
                    // Each object prints as its key followed by its bytes read as ASCII, for
                    // example "0=abc; 1=xyz".
                    values = id == null ? string.Empty : string.Join("; ", id.Objects.Select(o => o.Key + "=" + Encoding.ASCII.GetString(o.Value)));
                    break;
                case "raw":
                    // Program.Hex reads two hex digits per byte, so "0300640002" gives 03 00 64 00
                    // 02; a trailing odd digit is dropped because the length is halved.
                    byte[] pdu = Program.Hex(a[0]);
                    status = proxy.SendRequest(slave, pdu, out byte[] rsp, out exceptionCode);
                    values = rsp == null ? string.Empty : string.Join(" ", rsp.Select(b => b.ToString("X2")));
                    break;
                default:
                    // The proxy is closed before the usage message because the connection was
                    // already opened above.
                    proxy.Close();
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            proxy.Close();
            Console.WriteLine("status: {0}", status);
            Console.WriteLine("exception code: {0}", exceptionCode);
            Console.WriteLine("values: {0}", values);
            return status == ErrCode.NETOBJ_SUCCESS ? 0 : 1;
        }
    }
}
