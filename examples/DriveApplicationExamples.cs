using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DriveApplication;
using DriveApplication.DASObjects;
using ModbusServices;

namespace Examples
{
    /// <summary>
    /// 021 DriveApplication: the host's part. Makes a TCP link of 017's ComModule to a drive (e.g.
    /// the DriveStandIn on 127.0.0.1), creates ApplicationFunctions, opens a session, runs one
    /// drive service and prints its result, then ends the session and the worker with Kill().
    /// msmonitor-ui shows MSMonitorUserControl in a form on that link.
    /// </summary>
    internal static class DriveApplicationExamples
    {
        private const string Usage = "usage: drive <host> <port> session | locate | params-read <adr,...> | params-write <adr=value,...> | objects-read <0x...,...> | d2d | msmonitor <device>";

        public static int Drive(string[] args)
        {
            if (args.Length < 3 || (args.Length < 4 && new[] { "params-read", "params-write", "objects-read", "msmonitor" }.Contains(args[2])))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            if (!ModbusServicesExamples.OpenLink(args[0], args[1]))
            {
                return 1;
            }
            var drive = new ApplicationFunctions();
            try
            {
                byte sessionId = 0;
                ushort timeout = 5000;
                if (!drive.OpenSession(ref sessionId, ref timeout))
                {
                    Console.WriteLine("no session");
                    return 1;
                }
                Console.WriteLine("session {0} open, timeout {1} ms", sessionId, timeout);
                switch (args[2])
                {
                    case "session":
                        byte count = 0;
                        bool oldest = drive.GetSessionInfo(sessionId, ref count);
                        Console.WriteLine("sessions open: {0}, this one the oldest: {1}", count, oldest);
                        break;
                    case "locate":
                        Console.WriteLine("visual localisation: {0}", drive.DeviceVisualLocalization());
                        break;
                    case "params-read":
                        ushort[] addresses = args[3].Split(',').Select(a => ushort.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                        foreach (var param in drive.ReadParams(addresses))
                        {
                            Console.WriteLine("{0}: {1} {2} {3}", param.Key, param.Value.result, param.Value.type, Show(param.Value.value));
                        }
                        break;
                    case "params-write":
                        // The types come from a read of the same parameters.
                        var values = args[3].Split(',').Select(a => a.Split('=')).ToDictionary(a => ushort.Parse(a[0], CultureInfo.InvariantCulture), a => uint.Parse(a[1], CultureInfo.InvariantCulture));
                        var read = drive.ReadParams(values.Keys.ToArray());
                        var writes = values.ToDictionary(v => v.Key, v => new ApplicationFunctions.ParamArgs { type = read[v.Key].type, value = v.Value });
                        foreach (var param in drive.WriteParams(writes))
                        {
                            Console.WriteLine("{0} = {1}: {2}", param.Key, values[param.Key], param.Value.result);
                        }
                        break;
                    case "objects-read":
                        foreach (var obj in drive.ReadObjects(args[3].Split(',')))
                        {
                            Console.WriteLine("{0}: {1} {2}", obj.Key, obj.Value.result, obj.Value.objectValue == null ? "" : BitConverter.ToString(obj.Value.objectValue));
                        }
                        break;
                    case "d2d":
                        D2DStatusObj d2d = drive.D2DStatusObject();
                        if (d2d == null)
                        {
                            Console.WriteLine("no D2D status");
                            return 1;
                        }
                        Console.WriteLine("device {0}, role {1}, master {2}, state {3}, master set {4}, duplicate id {5}, duplicate master {6}, id out of range {7}",
                            d2d.m_deviceID, d2d.m_role, d2d.m_masterID, d2d.m_state, d2d.m_masterSet, d2d.m_dupID, d2d.m_dupMasterRole, d2d.m_outRangeID);
                        Console.WriteLine("registered: {0}", string.Join(" ", Enumerable.Range(0, 32).Where(i => d2d.m_registeredDevices[i])));
                        Console.WriteLine("available: {0}", string.Join(" ", Enumerable.Range(0, 32).Where(i => d2d.m_availableDevices[i])));
                        break;
                    case "msmonitor":
                        IList<MSMonitorDataObj> monitor = drive.MSMonitorService(byte.Parse(args[3], CultureInfo.InvariantCulture));
                        if (monitor == null)
                        {
                            Console.WriteLine("no monitoring data");
                            return 1;
                        }
                        foreach (MSMonitorDataObj data in monitor)
                        {
                            Console.WriteLine("{0}: {1} {2}{3} value {4} dot {5} unit {6}", data.m_adl, data.m_result, data.m_type, data.m_signed ? " signed" : "", data.m_value, data.m_valueDot, data.m_unit);
                        }
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
                return 0;
            }
            finally
            {
                drive.Kill();
            }
        }

        public static int MSMonitorUi(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: msmonitor-ui <host> <port>");
                return 2;
            }
            if (!ModbusServicesExamples.OpenLink(args[0], args[1]))
            {
                return 1;
            }
            var drive = new ApplicationFunctions();
            byte sessionId = 0;
            ushort timeout = 5000;
            drive.OpenSession(ref sessionId, ref timeout);
            var monitor = new MSMonitorUserControl { ApplicationnFuncs = drive, Dock = DockStyle.Fill };
            var form = new Form { Text = "MSMonitor " + args[0] + ":" + args[1], ClientSize = monitor.Size };
            form.Controls.Add(monitor);
            Application.Run(form);
            drive.Kill();
            return 0;
        }

        private static string Show(object value)
        {
            return value is Array array ? string.Join(",", array.Cast<object>()) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
