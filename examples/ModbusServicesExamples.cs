/*
 * Hosts ModbusServices screens and services outside their own application. Ui places one control
 * in a form, or shows the discovery dialog. Identify and Param first open a TCP link through
 * OpenLink, then call the static identification and parameter services. All three paths share
 * ComModule.ComComponent. OpenLink loads the address into ComModule, makes its port manager the
 * active port of the Modbus manager and opens it; the services are called only after that
 * succeeds. Exit codes match the other examples: 2 for usage errors, 1 for failure, 0 for success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ModbusServices;
using ModbusServices.MultiPort;
using ModbusServices.ParametersAcc;
using UtilsUC.UserPreferences;

namespace Examples
{
    /// <summary>
    /// 017 ModbusServices: the host's part. Reads ComModule.ComComponent (which builds the Modbus
    /// stack and its services), then shows one of the screens in a form, or opens a TCP link to a
    /// drive (e.g. the DriveStandIn on 127.0.0.1) and runs the device identification of the ports
    /// panel or a parameter read/write, printing the result.
    /// </summary>
    internal static class ModbusServicesExamples
    {
        private const string UiUsage = "usage: modbus-ui config|ports|multiport|discovery [<host> <port>]";

        public static int Ui(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine(UiUsage);
                return 2;
            }
            string host = args.Length > 2 ? args[1] : "127.0.0.1";
            string port = args.Length > 2 ? args[2] : ComModule.TCP_PORT;
            ComModule comModule = ComModule.ComComponent;
            Form form = new Form { Text = "ModbusServices " + args[0], AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            switch (args[0])
            {
                case "config":
                    var config = new ConfigControl();
                    config.CommunicationConfiguration = new CommunicationConfig { Ipv4Address = host, Ipv4Port = port, Protocol = "IPV4" };
                    var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
                    ok.Click += (sender, e) =>
                    {
                        // The form closes only when validate returns OK; any other result leaves
                        // it open for another try.
                        if (config.validate() == DialogResult.OK)
                        {
                            Console.WriteLine("saved: {0} (CP2102N mode {1})", comModule.GetCommStrFromConfig(), config.CP2102NSelectedMode);
                            form.Close();
                        }
                    };
                    // AutoSize is switched off so the ClientSize set next is kept: the config
                    // control's size plus room for the button below it.
                    form.AutoSize = false;
                    form.ClientSize = new Size(config.Width, config.Height + ok.Height);
                    config.Dock = DockStyle.Fill;
                    form.Controls.Add(config);
                    // The button is added after the Fill control, so WinForms docks it first at
                    // the bottom and the config control fills what remains; swapping the two Add
                    // calls would let the config control cover the button.
                    form.Controls.Add(ok);
                    break;
                case "ports":
                    var ports = new ModbusServices.PortsContainer.PortsContainer { Dock = DockStyle.Fill };
                    form.AutoSize = false;
                    form.ClientSize = new Size(700, 300);
                    form.Controls.Add(ports);
                    // The panel opens the saved link once it has a window to show the result in.
                    form.Shown += (sender, e) =>
                    {
                        UserPrefsCommunication prefs = UserPrefsCommunication.CreateDefault();
                        prefs.IPv4CommPreferences.IPAddress = host;
                        prefs.IPv4CommPreferences.Port = port;
                        // ActiveComm becomes "TCP" only when host and port were given; otherwise
                        // the default preferences keep their own choice.
                        prefs.ActiveComm = args.Length > 2 ? "TCP" : prefs.ActiveComm;
                        ports.LoadCommSettings(prefs);
                    };
                    form.FormClosing += (sender, e) =>
                    {
                        // The panel's settings are read back and printed before OnClose runs.
                        UserPrefsCommunication saved = ports.GetCommSettings();
                        Console.WriteLine("saved: {0} {1}:{2}", saved.ActiveComm, saved.IPv4CommPreferences.IPAddress, saved.IPv4CommPreferences.Port);
                        ports.OnClose();
                    };
                    break;
                case "multiport":
                    // This case leaves AutoSize on, so the form sizes itself to the control.
                    form.Controls.Add(new MultiPortControl());
                    break;
                case "discovery":
                    // The dialog is modal and disposed by the using block, and 0 is returned
                    // whatever it returns, without reaching Application.Run.
                    using (var discovery = new DiscoveryForm())
                    {
                        DialogResult result = discovery.ShowDialog();
                        Console.WriteLine("{0}: {1}", result, discovery.SelectedIpv6Address);
                    }
                    return 0;
                default:
                    Console.Error.WriteLine(UiUsage);
                    return 2;
            }
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// identify &lt;host&gt; &lt;port&gt;: the identification objects, then the ports panel's
        /// device identification (reference, state, last fault).
        /// </summary>
        public static int Identify(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: identify <host> <port>");
                return 2;
            }
            if (!OpenLink(args[0], args[1]))
            {
                return 1;
            }
            // 248 is the same address string OpenLink loads into the configuration; element 5 of
            // the result is cast to a list of string pairs, printed as id and text, and a null
            // result skips the listing.
            object[] identification = ModbusServices.ZallanexIdentification.ZallanexIdentification.ProcessIdentificationRequest(new object[] { (byte)248, (byte)1 });
            if (identification != null)
            {
                foreach (string[] item in (List<string[]>)identification[5])
                {
                    Console.WriteLine("object {0}: {1}", item[0], item[1]);
                }
            }
            var panel = new ModbusServices.PortsContainer.PortsContainer();
            // The outcome text is read from the panel's status strip, from labels 3 to 5 by name
            // and joined; First throws if the panel holds no StatusStrip.
            bool found = panel.DiscoverNewServer(248, 1);
            StatusStrip status = panel.Controls.OfType<StatusStrip>().First();
            Console.WriteLine("{0} {1}{2}{3}", found ? "SUCCESS" : "FAILURE", status.Items["toolStripStatusLabel3"].Text,
                status.Items["toolStripStatusLabel4"].Text, status.Items["toolStripStatusLabel5"].Text);
            return found ? 0 : 1;
        }

        /// <summary>
        /// param &lt;host&gt; &lt;port&gt; read &lt;reg&gt; &lt;n&gt; | write &lt;reg&gt; &lt;value&gt;
        /// </summary>
        public static int Param(string[] args)
        {
            // At least five arguments are needed, and the verb must be exactly read or write;
            // args[4] is the count for read and the value for write.
            if (args.Length < 5 || (args[2] != "read" && args[2] != "write"))
            {
                Console.Error.WriteLine("usage: param <host> <port> read <reg> <n> | write <reg> <value>");
                return 2;
            }
            if (!OpenLink(args[0], args[1]))
            {
                return 1;
            }
            // The register and the count or value are passed on as the raw strings, unparsed,
            // after the address byte.
            object[] request = { (byte)248, args[3], args[4] };
            object[] reply = args[2] == "read" ? ReadParameter.ProcessReadRequest(request) : WriteParameter.ProcessWriteRequest(request);
            // A null reply and an empty reply are told apart: the first prints "no reply", the
            // second "error reply"; otherwise only element 0 is printed.
            if (reply == null || reply.Length == 0)
            {
                Console.WriteLine(reply == null ? "no reply" : "error reply");
                return 1;
            }
            Console.WriteLine(reply[0]);
            return 0;
        }

        /// <summary>
        /// Makes a TCP link (IPv6 when the host has a ':') the active link of ComModule and opens it.
        /// </summary>
        internal static bool OpenLink(string host, string port)
        {
            // Any colon selects IPv6, so "::1" and "fe80::1" both go that way; the address "248"
            // is passed as a string.
            ComModule.loadConfig(host.Contains(":") ? "IPV6" : "IPV4", host, port, "248");
            CommunicationPorts.PortDefinition.ComPort link = ComModule.ComComponent.PortManager;
            ComModule.ComComponent.ModbusManager.SetComPortAsActive(link);
            // Opening is the last step, after the port is made active; on failure false is
            // returned and the callers exit with 1 without calling any service.
            if (!link.OpenPort())
            {
                Console.Error.WriteLine("cannot open {0} port {1}", host, port);
                return false;
            }
            return true;
        }
    }
}
