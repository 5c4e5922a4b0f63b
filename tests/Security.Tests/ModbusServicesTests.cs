using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FileManagerProtocol;
using ModbusProtocol.ModbusServices;
using ModbusServices;
using ModbusServices.DriveApplications;
using ModbusServices.Keypad;
using ModbusServices.ParametersAcc;
using StandIn;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 017 ModbusServices jobs: ComModule, the screens and the request helpers against the drive
    /// stand-in on loopback. The helpers and the polling loop send through static clients (the
    /// last Modbus manager built), so these tests share the "ModbusPolling" collection, and each
    /// starts with a fresh ComModule, whose manager the clients then use.
    /// </summary>
    [Collection("ModbusPolling")]
    public class ModbusServicesTests
    {
        public ModbusServicesTests()
        {
            // xUnit builds a new instance for each test, so this runs first in every test and
            // drops the static component left by the previous one.
            ComModule.ComComponent = null;
        }

        private static DriveStandIn StartDrive(int port = 0, bool ipv6 = false)
        {
            // 63099 and 63001 (maintenance) need the whole 16-bit register space.
            var drive = new DriveStandIn(0x10000);
            drive.Start(port, ipv6);
            return drive;
        }

        /// <summary>Makes a TCP link to the drive ComModule's active link and opens it.</summary>
        internal static void Link(int port)
        {
            // The last argument, 248, becomes the local client's Modbus address. PortManager is
            // read only after loadConfig, so the manager made active and opened belongs to the
            // link just loaded.
            ComModule.loadConfig("IPV4", "127.0.0.1", port.ToString(), "248");
            ComModule.ComComponent.ModbusManager.SetComPortAsActive(ComModule.ComComponent.PortManager);
            ComModule.ComComponent.PortManager.OpenPort();
        }

        private static int FreePort()
        {
            // Binding port 0 and releasing it gives a port with nothing listening, which the
            // no-drive cases use to get a refused connection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all nested children; Single throws when the name matches no control or more
            // than one.
            return (T)root.Controls.Find(name, true).Single();
        }

        private static Form Show(Control control)
        {
            // The form is sized to the control and shown, and one DoEvents lets handles get
            // created and pending messages run before the test acts. Callers dispose the form.
            var form = new Form { ClientSize = control.Size };
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        internal static bool PumpUntil(Func<bool> done, int timeoutMs = 15000)
        {
            // Pumps messages and sleeps 20 ms between checks, so UI-thread work such as timers and
            // posted calls can progress. The final call to done decides the result, so a condition
            // met right at the deadline still counts.
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!done() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>A ConfigControl whose IPv4 link is 127.0.0.1:port, with that tab chosen.</summary>
        private static ConfigControl IPv4Config(int port)
        {
            // Protocol IPV4 selects the IPv4 choice, and Init loads the configuration into the
            // controls.
            var control = new ConfigControl { CommunicationConfiguration = new CommunicationConfig { Ipv4Address = "127.0.0.1", Ipv4Port = port.ToString(), Protocol = "IPV4" } };
            control.Init();
            return control;
        }

        [Fact]
        public void J1_ComComponent_RegistersTheServicesByRequestCode()
        {
            var server = ComModule.ComComponent.ModbusManager.ModbusLocalServer;
            // Each of these codes, with no request body, makes ProcessMessage throw
            // NotSupportedException. The unhandled 0x10 at the end only returns false.
            foreach (byte code in new byte[] { 0x03, 0x06, 0x2B, 0x33, 0x44 })
            {
                Assert.Throws<NotSupportedException>(() => { var m = new ModbusMessage { requestCode = code }; server.ProcessMessage(ref m); });
            }
            // Code 105 is answered with its request echoed unchanged. Code 34 gets a response that
            // starts with the same three bytes as its request.
            var poll = new ModbusMessage { requestCode = 105, Request = new byte[] { 248, 105, 0 } };
            Assert.True(server.ProcessMessage(ref poll));
            Assert.Equal(new byte[] { 248, 105, 0 }, poll.Response);
            var fmp = new ModbusMessage { requestCode = 34, Request = new byte[] { 248, 34, 1 } };
            Assert.True(server.ProcessMessage(ref fmp));
            Assert.Equal(new byte[] { 248, 34, 1 }, fmp.Response.Take(3));
            var unknown = new ModbusMessage { requestCode = 0x10 };
            Assert.False(server.ProcessMessage(ref unknown));
        }

        [Theory]
        [InlineData("SERIAL", "SERIAL,/dev/ttyS1,38400,8,No parity,Two")]
        [InlineData("IPV4", "IPV4,127.0.0.1,1502")]
        [InlineData("IPV6", "IPV6,::1,2502")]
        [InlineData("Modbus", "")]
        public void J2J3_LinkFromStrings_IsSavedAsText(string protocol, string expected)
        {
            // The values are for the serial link (baud, data bits, parity, stop bits, port, 17),
            // the IPv4 link (address, port, 18) and the IPv6 link (address, port, 19).
            ComModule.loadFullConfig("38400", "8", "No parity", "Two", "/dev/ttyS1", "17", "127.0.0.1", "1502", "18", "::1", "2502", "19");
            // An unknown protocol such as "Modbus" yields an empty link string.
            ComModule.SetActiveComm(protocol);
            Assert.Equal(expected, ComModule.ComComponent.GetCommStrFromConfig());
            // The local client's address stays 17, the serial value, whichever protocol is active.
            // The IPv4 loadConfig below sets it from its last argument, 9.
            Assert.Equal(17, ComModule.ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress);
            if (protocol == "IPV4")
            {
                ComModule.loadConfig("IPV4", "127.0.0.2", "15020", "9");
                Assert.Equal("IPV4,127.0.0.2,15020", ComModule.ComComponent.GetCommStrFromConfig());
                Assert.Equal(9, ComModule.ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress);
            }
            else if (protocol == "SERIAL")
            {
                // The serial loadConfig replaces every serial field, as the rebuilt string shows.
                ComModule.loadConfig("SERIAL", "9600", "7", "Odd", "One", "/dev/ttyS2", "3");
                Assert.Equal("SERIAL,/dev/ttyS2,9600,7,Odd,One", ComModule.ComComponent.GetCommStrFromConfig());
            }
        }

        [Theory]
        [InlineData("mdbRadioButton", "SERIAL")]
        [InlineData("ipv4RadioButton", "IPV4")]
        [InlineData("ipv6RadioButton", "IPV6")]
        public void J4_Validate_SavesAProtocolThatComModuleAndTheScreenKnow(string radio, string protocol)
        {
            ConfigControl control = IPv4Config(502);
            // A port is added and selected so that the serial choice has a port to validate.
            ComboBox comPort = Find<ComboBox>(control, "comboBoxComPort");
            comPort.SelectedIndex = comPort.Items.Add("/dev/ttyS7");
            Find<RadioButton>(control, radio).Checked = true;

            Assert.Equal(DialogResult.OK, control.validate());
            Assert.Equal(protocol, control.CommunicationConfiguration.Protocol);
            var expected = protocol == "SERIAL" ? ComModule.ComComponent.SerialPortManager
                : protocol == "IPV4" ? ComModule.ComComponent.TcpIpv4PortManager : ComModule.ComComponent.TcpIpv6PortManager;
            // Validation also switches ComModule's active port manager to the one for the chosen
            // protocol.
            Assert.Same(expected, ComModule.ComComponent.PortManager);

            // A second control built on the saved configuration checks the same radio button, so
            // the saved protocol string is one the screen reads back.
            var again = new ConfigControl { CommunicationConfiguration = control.CommunicationConfiguration };
            again.Init();
            Assert.True(Find<RadioButton>(again, radio).Checked);
        }

        [Fact]
        public void J4_Validate_RefusesAnEmptyAddressAndSavesNothing()
        {
            ConfigControl control = IPv4Config(502);
            Find<TextBox>(control, "ipv4AddrTextBox").Text = string.Empty;
            string shown = null;
            // The refusal is told in a message box; the timer reads and closes it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // The tick runs inside the message box's own modal loop on this thread, and
                // validate returns only after the box closes. The box is found as the first open
                // modal form.
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (box != null)
                    {
                        shown = box.Controls.Cast<Control>().Select(c => c.Text).FirstOrDefault(t => t.Contains("IP")) ?? box.Text;
                        box.Close();
                    }
                };
                timer.Start();
                Assert.Equal(DialogResult.No, control.validate());
            }
            // The configuration keeps its IPV4 protocol and old address, so a refused validation
            // saves nothing.
            Assert.NotNull(shown);
            Assert.Equal("IPV4", control.CommunicationConfiguration.Protocol);
            Assert.Equal("127.0.0.1", control.CommunicationConfiguration.Ipv4Address);
        }

        [Theory]
        [InlineData(0, ConfigControl.CP2102NMode.UnpoweredModbus)]
        [InlineData(1, ConfigControl.CP2102NMode.PoweredModbus)]
        [InlineData(2, ConfigControl.CP2102NMode.FirmwareBasic)]
        [InlineData(3, ConfigControl.CP2102NMode.Wscope5V)]
        [InlineData(4, ConfigControl.CP2102NMode.Wscope3_3V)]
        [InlineData(5, ConfigControl.CP2102NMode.Unknown)]
        public void J4_Validate_ReportsTheCP2102NModeOfTheChosenItem(int item, ConfigControl.CP2102NMode mode)
        {
            ConfigControl control = IPv4Config(502);
            // Item indexes map to the mode values in order, and index 5 reports Unknown.
            Find<ComboBox>(control, "comboBoxCP2102NMode").SelectedIndex = item;
            Assert.Equal(DialogResult.OK, control.validate());
            Assert.Equal(mode, control.CP2102NSelectedMode);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J5_Test_ShowsOkWithTheDriveAndNokWithout(bool driveThere)
        {
            DriveStandIn drive = driveThere ? StartDrive() : null;
            try
            {
                // Without a drive the control points at a free port, where the connection is
                // refused.
                ConfigControl control = IPv4Config(driveThere ? drive.Port : FreePort());
                using (Form form = Show(control))
                {
                    // The image is read right after PerformClick, so the click has already set it.
                    Find<Button>(control, "buttonPing").PerformClick();
                    Image result = Find<PictureBox>(control, "pictureBoxPing").Image;
                    // Rebuilding the colour from R, G and B drops alpha and any named-colour state
                    // that Color equality would also compare.
                    Color pixel = ((Bitmap)result).GetPixel(5, 5);
                    Assert.Equal(driveThere ? Color.FromArgb(0x2E, 0xA0, 0x43) : Color.FromArgb(0xD7, 0x3A, 0x49), Color.FromArgb(pixel.R, pixel.G, pixel.B));
                }
            }
            finally
            {
                drive?.Dispose();
            }
        }

        [Fact]
        public void J6_Discovery_ListsTheDriveWithItsHexStatus_AndGivesTheChosenAddressBack()
        {
            // The discovery form gets its one-line device list from the file named in
            // SECURITY_DISCOVERY_DEVICES, and that line names ::1%1.
            string devices = Path.GetTempFileName();
            File.WriteAllText(devices, "::1%1 00:80:F4:00:00:01 Drive-1 ATV630D22M3 App1 V1.2ie02\n");
            Environment.SetEnvironmentVariable("SECURITY_DISCOVERY_DEVICES", devices);
            try
            {
                using (DriveStandIn drive = StartDrive(502, true))
                {
                    drive.Registers[DiscoveredDevice.HMISAdl] = 0x17; // FLT, read back as "0017"
                    var form = new DiscoveryForm();
                    form.Show();
                    ListView list = form.Controls.Find("objectListViewDevices", true).OfType<ListView>().Single();
                    // The list fills after the form is shown, so messages are pumped until exactly
                    // one row appears.
                    Assert.True(PumpUntil(() => list.Items.Count == 1));
                    ListViewItem row = list.Items[0];
                    // The row holds a "Turn ON" cell, the reference and name from the list line,
                    // the status register shown as FLT, and the address.
                    Assert.Equal(new[] { "Turn ON", "ATV630D22M3", "Drive-1", "FLT", "::1%1" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                    // The focused row is what SelectedIpv6Address returns once the form closes.
                    row.Focused = true;
                    form.Close();
                    Assert.Equal("::1%1", form.SelectedIpv6Address);
                }
            }
            finally
            {
                // The variable and the temp file are removed in finally, so later tests see no
                // device list.
                Environment.SetEnvironmentVariable("SECURITY_DISCOVERY_DEVICES", null);
                File.Delete(devices);
            }
        }

        private static string Status(Control panel, string label)
        {
            // Reads a named item of the single StatusStrip placed directly on the panel.
            return panel.Controls.OfType<StatusStrip>().Single().Items[label].Text;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J9_Identify_ShowsReferenceStateAndLastFault(bool driveThere)
        {
            var panel = new ModbusServices.PortsContainer.PortsContainer();
            using (Show(panel))
            using (DriveStandIn drive = StartDrive())
            {
                drive.Registers[3240] = 2;   // RDY
                drive.Registers[7121] = 16;  // OHF
                Link(driveThere ? drive.Port : FreePort());
                // DiscoverNewServer(248, 1) returns true only when the drive answers, and the
                // labels are checked only in that case.
                Assert.Equal(driveThere, panel.DiscoverNewServer(248, 1));
                if (driveThere)
                {
                    Assert.Equal("Ref : STANDIN-DRIVE", Status(panel, "toolStripStatusLabel3"));
                    Assert.Equal(" | HMI : RDY", Status(panel, "toolStripStatusLabel4"));
                    Assert.Equal(" | Last Fault : OHF", Status(panel, "toolStripStatusLabel5"));
                }
            }
        }

        [Theory]
        [InlineData("toolStripMenuItemEraseFlash", 63099, 16384, 21072)]
        [InlineData("enableDebugModeToolStripMenuItem", 63001, 1, 20299)]
        [InlineData("toolStripMenuItemFCS", 8002, 64, 0)]
        public void J10_MaintenanceMenu_WritesTheDrive(string item, int register, int value, int lastLock)
        {
            var panel = new ModbusServices.PortsContainer.PortsContainer();
            using (Show(panel))
            using (DriveStandIn drive = StartDrive())
            {
                Link(drive.Port);
                // The maintenance entries are in the drop-down of toolStripSplitButton1 on the
                // panel's status strip.
                var menu = (ToolStripSplitButton)panel.Controls.OfType<StatusStrip>().Single().Items["toolStripSplitButton1"];
                menu.DropDownItems[item].PerformClick();
                // The writes land after the click returns, so both registers are read under
                // drive.Sync while messages are pumped, until register holds value and register
                // 1500 holds lastLock.
                Assert.True(PumpUntil(() => { lock (drive.Sync) { return drive.Registers[register] == value && drive.Registers[1500] == lastLock; } }));
            }
        }

        [Fact]
        public void J11_Polling_CarriesTheDrivesFmpReadOfAPcFileAndItsAnswer()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "read by the drive through polling");
            using (DriveStandIn drive = StartDrive())
            {
                Link(drive.Port);
                ComModule.ComComponent.MessageExecutorMgr.OnConnected(248);
                try
                {
                    byte[] data = null;
                    // Negotiation goes first with client id 0, and its reply supplies the client
                    // id used by the open and the read.
                    ProtocolSerializer.EncodeNegotiateMessageData(0x0100, 228, 5000, 1039, ref data);
                    FMP_Message reply = Exchange(drive, 0, 0x80, 1, 0, 0, data);
                    ushort clientId = 0, version = 0, size = 0;
                    short timeout = 0;
                    Assert.True(ProtocolSerializer.DeoceNegotiateMessageData(reply.tu08MessageData, ref clientId, ref version, ref size, ref timeout));

                    // Opening the temp file with "r" has to yield a non-zero EID, which the read
                    // then uses.
                    ProtocolSerializer.EncodeOpenReqMessageData(file, "r", ref data);
                    reply = Exchange(drive, clientId, 0, 2, 1, 0, data);
                    ushort eid = 0;
                    uint index = 0;
                    Assert.True(ProtocolSerializer.DecodeOpenRespMessageData(reply.tu08MessageData, ref eid, ref index));
                    Assert.NotEqual(0, eid);

                    // A 200-byte read from offset 0 covers the whole file. The reply data has 4
                    // bytes in front of the file content.
                    ProtocolSerializer.EncodeReadReqMessageData(200, 0, ref data);
                    reply = Exchange(drive, clientId, 1, 4, 1, eid, data);
                    Assert.Equal("read by the drive through polling", Encoding.UTF8.GetString(reply.tu08MessageData, 4, reply.tu08MessageData.Length - 4));
                }
                finally
                {
                    ComModule.ComComponent.MessageExecutorMgr.OnDisconnected();
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Holds one FMP request (function 34) for the PC in the drive and waits for the PC's answer
        /// to come back in a poll.
        /// </summary>
        private static FMP_Message Exchange(DriveStandIn drive, ushort clientId, byte seq, byte code, byte subCode, ushort eid, byte[] data)
        {
            var request = new FMP_Message { u16MessageDataSize = (ushort)data.Length, tu08MessageData = data };
            request.fmp_header.u16ClientId = clientId;
            request.fmp_header.u08SeqId = seq;
            request.fmp_header.u08Code = code;
            request.fmp_header.u08SubCode = subCode;
            request.fmp_header.EID = eid;
            int answers;
            // The answer count is taken under the same lock as the enqueue, so the first answer
            // added after that, at index answers, is the reply to this request.
            lock (drive.Sync)
            {
                drive.PollRequests.Enqueue(new byte[] { 248, 34, 1 }.Concat(ProtocolSerializer.EncodeMessageInNativeFormat(request)).ToArray());
                answers = drive.PollAnswers.Count;
            }
            Assert.True(PumpUntil(() => { lock (drive.Sync) { return drive.PollAnswers.Count > answers; } }));
            byte[] answer;
            lock (drive.Sync)
            {
                answer = drive.PollAnswers[answers];
            }
            // The reply repeats the prefix, and the rest decodes as an FMP message. A set error
            // flag fails the test with its error code in hex.
            Assert.Equal(new byte[] { 248, 34, 1 }, answer.Take(3));
            FMP_Message decoded = ProtocolSerializer.DecodeMessageFromNativeFormat(answer.Skip(3).ToArray());
            Assert.False(decoded.fmp_header.isError, "FMP error 0x" + decoded.fmp_header.u16Error.ToString("X4"));
            return decoded;
        }

        [Fact]
        public void J13_RequestHelpers_ReadWriteKeypadAndDriveServices()
        {
            using (DriveStandIn drive = StartDrive())
            {
                Link(drive.Port);
                // The register number goes in as a string and the value as an int, and success
                // comes back as a single true.
                Assert.Equal(new object[] { true }, WriteParameter.ProcessWriteRequest(new object[] { (byte)248, "9001", 0x1234 }));
                Assert.Equal(0x1234, drive.Registers[9001]);
                // Two registers from 9001, 0x1234 and 0, come back as one string of four hex
                // digits each: "12340000".
                Assert.Equal("12340000", ReadParameter.ProcessReadRequest(new object[] { (byte)248, 9001, (ushort)2 })[0]);
                // Two registers from 65535 run past the last address, so the result is empty.
                Assert.Empty(ReadParameter.ProcessReadRequest(new object[] { (byte)248, 65535, 2 }));

                // INIT returns its whole reply frame as separate byte objects, starting with unit
                // 248 and 0x44.
                object[] init = Keypad.ProcessKeypadRequest(new object[] { (byte)248, (byte)Keypad.REQUEST_SUBCODE.INIT });
                Assert.Equal(new object[] { (byte)248, (byte)0x44, (byte)0x09, (byte)0, (byte)0, (byte)192, (byte)8, (byte)1, (byte)0, (byte)0 }, init);
                Keypad.ProcessKeypadRequest(new object[] { (byte)248, (byte)Keypad.REQUEST_SUBCODE.WRITE_KPD_VALUE, (byte)Keypad.KEYID.RUN });
                Assert.Equal(new[] { (byte)Keypad.KEYID.RUN }, drive.KeypadKeys);

                // read object 0x0301 (IP settings of interface 1)
                byte[] reply = ModbusDriveSvc.ProcessDriveSvcRequest(new byte[] { 4, 0, 1, 0, 0, 0, 4, 0, 1, 0, 0x03, 0x01 });
                // The reply starts with 4 and 0, and its last 13 bytes are the object's contents.
                Assert.Equal(new byte[] { 4, 0 }, reply.Take(2));
                Assert.Equal(drive.Objects[0x0301], reply.Skip(reply.Length - 13));
            }
        }
    }
}
