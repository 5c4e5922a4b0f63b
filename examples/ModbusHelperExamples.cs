/*
 * Turns the mb command line into one ModbusHelper request object, sends it with ModbusClient and
 * prints both hex dumps, the result code and, on success, the fields the request type decoded.
 * Only the count of arguments before the verb is checked; each case indexes its own arguments
 * directly, so a missing one throws IndexOutOfRangeException and a non-numeric one throws
 * FormatException. The exit code is 2 for a usage error, 1 for any result other than E_OK, and 0
 * otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using ModbusHelper;

namespace Examples
{
    /// <summary>
    /// 007 ModbusHelper: the host's part. Builds one request class from the arguments, sends it
    /// with ModbusClient to a drive (e.g. the DriveStandIn on 127.0.0.1) and prints the result
    /// code, the values and the request/response hex dumps.
    /// </summary>
    internal static class ModbusHelperExamples
    {
        private const string Usage = "usage: mb <host> <port> <unit> read <adr> <n> | write <adr> <v1,v2,...> | ip [1|2] | setip <1|2> <mode> <ip> <mask> <gw> | security | locate [tesys] | time | settime <yy> <mo> <d> <h> <mi> <s>";

        public static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string host = args[0];
            // The port is parsed into a ushort and the unit into a byte, so a port above 65535 or
            // a unit above 255 throws OverflowException instead of wrapping.
            ushort port = ushort.Parse(args[1], CultureInfo.InvariantCulture);
            byte unit = byte.Parse(args[2], CultureInfo.InvariantCulture);
            // Skip(4) drops the host, port, unit and verb, so a[0] is the first argument after the
            // verb; for "mb h 502 1 read 100 2", a is {"100","2"}.
            string[] a = args.Skip(4).ToArray();
            ModbusRequest request;
            switch (args[3])
            {
                case "read": request = new ModbusRequestReadNWords(unit, ushort.Parse(a[0]), ushort.Parse(a[1])); break;
                case "write":
                    // The quantity sent is the length of the comma list: "10,20,30" gives three
                    // values, so 3 is passed as the count and always matches the array.
                    ushort[] values = a[1].Split(',').Select(ushort.Parse).ToArray();
                    request = new ModbusRequestWriteNWords(unit, ushort.Parse(a[0]), (ushort)values.Length, values);
                    break;
                // Only "2" selects the optional-port reader; no argument or any other value reads
                // port 1 with ModbusRequestReadIP.
                case "ip": request = a.Length > 0 && a[0] == "2" ? (ModbusRequest)new ModbusRequestReadOptIP(unit, 2) : new ModbusRequestReadIP(unit, 1); break;
                case "setip":
                    byte mode = byte.Parse(a[1]);
                    // a[0] picks the port ("2" selects the option writer), and a[1] to a[4] are
                    // mode, address, mask and gateway, passed on as strings.
                    request = a[0] == "2" ? (ModbusRequest)new ModbusRequestWriteOptIP(unit, mode, a[2], a[3], a[4]) : new ModbusRequestWriteIP(unit, mode, a[2], a[3], a[4]);
                    break;
                case "security": request = new ModbusRequestCheckSecurity(unit, 1); break;
                case "locate": request = a.Length > 0 && a[0] == "tesys" ? new ModbusTeSysRequestLocalize(unit) : new ModbusRequestLocalize(unit); break;
                case "time": request = new ModbusRequestReadDateTime(unit); break;
                case "settime":
                    // Take(6) does not pad, so fewer than six numbers make t shorter and t[5]
                    // throws.
                    int[] t = a.Take(6).Select(int.Parse).ToArray();
                    request = new ModbusRequestWriteDateTime(unit, t[0], t[1], t[2], t[3], t[4], t[5]);
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            var client = new ModbusClient(host, port);
            ModbusRequest.EResult result = client.SendRequest(request);
            // Everything printed below is read from the request object after the link has been
            // closed.
            client.Close();
            Console.WriteLine(request.GetRequestSr());
            Console.WriteLine(request.GetResponseStr());
            Console.WriteLine("result: {0}", result);
            // The exception code is printed only for E_EXCEPTION, the one result that carries a
            // device exception reply.
            if (result == ModbusRequest.EResult.E_EXCEPTION)
            {
                Console.WriteLine("exception code: {0}", request.ErroCode);
            }
            if (result != ModbusRequest.EResult.E_OK)
            {
                return 1;
            }
            // Write requests other than the date and time writer, and the locate requests, print
            // nothing more here.
            switch (request)
            {
                case ModbusRequestReadNWords r: Console.WriteLine("values: {0}", string.Join(",", r.Values)); break;
                case ModbusRequestReadIP r: Console.WriteLine("mode {0} ip {1} mask {2} gateway {3}", r.Mode, r.IP, r.Mask, r.Gateway); break;
                case ModbusRequestReadOptIP r: Console.WriteLine("mode {0} ip {1} mask {2} gateway {3}", r.Mode, r.IP, r.Mask, r.Gateway); break;
                case ModbusRequestCheckSecurity r: Console.WriteLine("security enabled: {0}", r.SecurityEnabled); break;
                case ModbusRequestReadDateTime r: Console.WriteLine("date {0} time {1}", r.DateAndTimeInfo.Date, r.DateAndTimeInfo.Time); break;
                case ModbusRequestWriteDateTime r: Console.WriteLine("date {0} time {1}", r.DateAndTimeInfo.Date, r.DateAndTimeInfo.Time); break;
            }
            return 0;
        }
    }
}
