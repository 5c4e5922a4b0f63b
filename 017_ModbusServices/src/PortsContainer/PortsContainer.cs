using CommunicationPorts.SerialPort;
using ModbusProtocol.ModbusManager;
using ModbusServices.ParametersAcc;
using ModbusServices.ZallanexIdentification;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UtilsUC.UserPreferences;

namespace ModbusServices.PortsContainer
{
    public class PortsContainer : UserControl
    {
        private const string identification = "Zallanex-Electric\0ATV630\0";
        /// <summary>
        /// Modbus unit id for every request in this panel. IdentifyDevice, start polling and the
        /// saved MdbUnitId use a literal 248 instead, so changing this value alone leaves them as
        /// they are.
        /// </summary>
        public static ushort address = 248;
        private const string serial = "SERIAL";
        private const ushort TBR2Address = 6023;
        private const ushort TBRAddress = 6003;
        private const string tcp = "TCP";
        /// <summary>
        /// Codes read from register 3240, mapped to the names shown after "HMI :".
        /// </summary>
        private readonly Dictionary<ushort, string> HMISEnum = new Dictionary<ushort, string>
        {
            {5, "ACC"},
            {7, "CLI"},
            {13, "CTL"},
            {1, "DCB"},
            {6, "DEC"},
            {22, "EP"},
            {20, "FA"},
            {23, "FLT"},
            {9, "FLU"},
            {8, "FST"},
            {11, "NLP"},
            {3, "NST"},
            {14, "OBR"},
            {21, "OK"},
            {12, "PRA"},
            {2, "RDY"},
            {4, "RUN"},
            {29, "SLS"},
            {15, "SOC"},
            {28, "SS1"},
            {19, "ST"},
            {30, "STO"},
            {18, "TC"},
            {0, "TUN"},
            {17, "USA"}
        };
        /// <summary>
        /// Codes read from register 7121, mapped to the names shown after "Last Fault :".
        /// </summary>
        private readonly Dictionary<ushort, string> LFTEnum = new Dictionary<ushort, string>
        {
            {61, "AI2F"},
            {105, "ASF"},
            {35, "BLF"},
            {41, "BRF"},
            {3, "CFF"},
            {4, "CFI"},
            {77, "CFI2"},
            {7, "CNF"},
            {34, "COF"},
            {10, "CRF1"},
            {99, "CSF"},
            {66, "DCF"},
            {76, "DLF"},
            {43, "ECF"},
            {2, "EEF1"},
            {30, "EEF2"},
            {8, "EPF1"},
            {38, "EPF2"},
            {108, "FBE"},
            {109, "FBES"},
            {58, "FCF1"},
            {59, "FCF2"},
            {73, "HCF"},
            {67, "HDF"},
            {6, "ILF"},
            {1, "INF"},
            {26, "INF1"},
            {27, "INF2"},
            {28, "INF3"},
            {29, "INF4"},
            {68, "INF6"},
            {51, "INF9"},
            {52, "INFA"},
            {53, "INFB"},
            {69, "INFE"},
            {64, "LCF"},
            {71, "LFF3"},
            {0, "NOF"},
            {18, "OBF"},
            {9, "OCF"},
            {16, "OHF"},
            {101, "OLC"},
            {17, "OLF"},
            {20, "OPF1"},
            {33, "OPF2"},
            {19, "OSF"},
            {50, "OTFL"},
            {21, "PHF"},
            {46, "PRF"},
            {49, "PTFL"},
            {107, "SAFF"},
            {23, "SCF1"},
            {31, "SCF2"},
            {32, "SCF3"},
            {55, "SCF4"},
            {56, "SCF5"},
            {5, "SLF1"},
            {42, "SLF2"},
            {45, "SLF3"},
            {24, "SOF"},
            {11, "SPF"},
            {57, "SRF"},
            {44, "SSF"},
            {54, "TJF"},
            {25, "TNF"},
            {100, "ULF"},
            {22, "USF"},
            {144, "UNK"}
        };
        /// <summary>
        /// Keys must match the combo box items exactly, since the write handler looks them up with
        /// the indexer. Values are hex text: "0020" for 19200 is written as 32. The read handler
        /// compares the reply text with these strings, so a reply not in exactly this four-digit
        /// uppercase form matches no entry and leaves the label unchanged.
        /// </summary>
        private readonly Dictionary<string, string> TBREnum = new Dictionary<string, string>
        {
            {"9600", "001C"},
            {"19200", "0020"},
            {"38400", "0024"},
            {"57600", "0028"},
            {"115200", "0030"},
            {"250000", "003C"}
        };
        private string currentlyOpennedPortId = string.Empty;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private CommunicationPorts.SerialPort.SerialPortHMI serialPortHMI1;
        private CommunicationPorts.TCPPort.TCPPortHMI tcpPortHMI1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton1;
        private System.Windows.Forms.ToolStripMenuItem testConnectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripMenuItem stopPollingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startPollingToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuNetBDR;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxNet;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuKpdBDR;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxKPD;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEraseFlash;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemInitialize;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFCS;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
        private System.Windows.Forms.ToolStripMenuItem enableDebugModeToolStripMenuItem;

        public PortsContainer()
        {
            InitializeComponent();
            // The menu and its combo box both carry the register in Tag, because one handler
            // serves both network and keypad entries and takes the register from the sender: 6003
            // for network, 6023 for keypad. The value is boxed as ushort, which the (ushort)
            // unboxing casts in the handlers require.
            this.toolStripComboBoxNet.Tag = (ushort)TBRAddress;
            this.toolStripMenuNetBDR.Tag = (ushort)TBRAddress;
            this.toolStripComboBoxKPD.Tag = (ushort)TBR2Address;
            this.toolStripMenuKpdBDR.Tag = (ushort)TBR2Address;
            if (this.tabControl1.SelectedTab != null && this.tabControl1.SelectedTab.Text != null)
                ComModule.ComComponent.m_protocol = this.tabControl1.SelectedTab.Text.ToUpper();
            // The designer gives each HMI its own manager. These lines replace them with the
            // shared managers from ComComponent, so they must run after InitializeComponent.
            tcpPortHMI1.PortManager = (CommunicationPorts.TCPPort.TCPPortManager)ComModule.ComComponent.TcpIpv4PortManager;
            serialPortHMI1.PortManager = (CommunicationPorts.SerialPort.SerialPortManager)ComModule.ComComponent.SerialPortManager;
            ComModule.ComComponent.ModbusManager.onUpdateActiveComPort += ModbusManager_onUpdateActiveComPort;
        }

        /// <summary>
        /// currentlyOpennedPortId is set only for the two known HMI types, but the connected image
        /// is set for any type.
        /// </summary>
        private void OnPortIsOpen(SerialPort.PortDefinition.PortHMI portType)
        {
            if (portType is CommunicationPorts.SerialPort.SerialPortHMI)
            {
                this.toolStripStatusLabel1.Text = "Serial Port Open";
                this.currentlyOpennedPortId = serial;
            }
            else if (portType is CommunicationPorts.TCPPort.TCPPortHMI)
            {
                this.toolStripStatusLabel1.Text = "TCP Port Open";
                this.currentlyOpennedPortId = tcp;
            }
            this.toolStripStatusLabel1.Image = Properties.Resources.Connected;
        }
        /// <summary>
        /// Besides making the port active, this stores it as the default manager of its kind. A
        /// port of any other type is made active but not stored.
        /// </summary>
        private void OnSetActiveComPort(object sender, SerialPort.PortDefinition.PortEventArgs e)
        {
            ComModule.ComComponent.ModbusManager.SetComPortAsActive(e.CommunicationPort);
            if (e.CommunicationPort is CommunicationPorts.TCPPort.TCPPortManager)
            {
                ComModule.ComComponent.DefaultTcpIpv4PortManager = e.CommunicationPort;
            }
            else if (e.CommunicationPort is CommunicationPorts.SerialPort.SerialPortManager)
            {
                ComModule.ComComponent.DefaultSerialPortManager = e.CommunicationPort;
            }
        }

        void ModbusManager_onUpdateActiveComPort(object sender, ComPortEventArgs e)
        {
            if (e.CommunicationPort is CommunicationPorts.SerialPort.SerialPortManager)
            {
                var serialLastExecErr = e.CommunicationPort as CommunicationPorts.SerialPort.SerialPortManager;
                var serialPreferences = new[] { serialLastExecErr.PortName, serialLastExecErr.Parity, serialLastExecErr.StopBits, serialLastExecErr.DataBits, serialLastExecErr.BaudRate };
                // The manager's values are read on the calling thread, and the HMI update is
                // queued to the UI thread with BeginInvoke. The order is name, parity, stop bits,
                // data bits, baud, the same order LoadCommSettings builds.
                this.BeginInvoke(new EventHandler(delegate
                {
                    serialPortHMI1.OnLoad(serialPreferences);
                    // Tab 0 is serial and tab 1 is TCP, the same mapping LoadCommSettings and
                    // GetCommSettings use.
                    this.tabControl1.SelectTab(0);
                }));
            }
            else if (e.CommunicationPort is CommunicationPorts.TCPPort.TCPPortManager)
            {
                var tcpLastExecErr = e.CommunicationPort as CommunicationPorts.TCPPort.TCPPortManager;
                var tcpPreferences = new[] { tcpLastExecErr.IPAddress, tcpLastExecErr.Port };
                this.BeginInvoke(new EventHandler(delegate
                {
                    tcpPortHMI1.OnLoad(tcpPreferences);
                    tabControl1.SelectTab(1);
                }));
            }
            else
                Debug.WriteLine("PortsContainer.ModbusManager_onUpdateActiveComPort unknown active com port");
        }

        private void OnPortIsClosed(SerialPort.PortDefinition.PortHMI portType)
        {
            this.toolStripStatusLabel1.Text = "No Connection";
            this.toolStripStatusLabel1.Image = Properties.Resources.DisconnectedDisturbed;
            this.currentlyOpennedPortId = string.Empty;
        }

        /// <summary>
        /// Returns true only when the identification request gives a non-empty reply, and only then
        /// are registers 3240 and 7121 read for the HMI and Last Fault labels. The identification
        /// uses mbusId, but both reads go to address. Element 5 of the reply must be a
        /// List&lt;string[]&gt;, and entry [1][1] is shown as the reference.
        /// </summary>
        public bool DiscoverNewServer(byte mbusId, byte devId)
        {
            var paramValues = new object[] { mbusId, devId };
            var responseValues = ZallanexIdentification.ZallanexIdentification.ProcessIdentificationRequest(paramValues);
            var found = false;
            if (responseValues != null && responseValues.Length != 0)
            {
                found = true;
                var info = (List<string[]>)responseValues[5];
                SetStatus(this.toolStripStatusLabel3, "Ref : " + info[1][1]);
            }
            if (found)
            {
                paramValues = new object[] { (byte)address, (ushort)3240, 1 };
                responseValues = ReadParameter.ProcessReadRequest(paramValues);
                if (responseValues != null)
                {
                    // The reply is parsed as hex text: "0015" gives 21, which maps to OK. A code
                    // missing from the table is shown as its decimal value.
                    var hmis = ushort.Parse(responseValues[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                    if (HMISEnum.ContainsKey(hmis))
                        SetStatus(this.toolStripStatusLabel4, " | HMI : " + HMISEnum[hmis]);
                    else
                        SetStatus(this.toolStripStatusLabel4, " | HMI : " + hmis);
                }
                paramValues = new object[] { (byte)address, (ushort)7121, 1 };
                responseValues = ReadParameter.ProcessReadRequest(paramValues);
                if (responseValues != null)
                {
                    var lft = ushort.Parse(responseValues[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                    if (LFTEnum.ContainsKey(lft))
                        SetStatus(this.toolStripStatusLabel5, " | Last Fault : " + LFTEnum[lft]);
                    else
                        SetStatus(this.toolStripStatusLabel5, " | Last Fault : " + lft);
                }
            }
            return found;
        }

        /// <summary>
        /// Test Connection and Factory Settings run DiscoverNewServer off the UI thread, so there
        /// the label is set through the status strip's thread.
        /// </summary>
        private void SetStatus(System.Windows.Forms.ToolStripStatusLabel label, string text)
        {
            if (this.statusStrip1.InvokeRequired)
                this.statusStrip1.BeginInvoke(new EventHandler(delegate { label.Text = text; }));
            else
                label.Text = text;
        }

        private void IdentifyDevice()
        {
            if (this.DiscoverNewServer(248, 1))
            {
                this.statusStrip1.BeginInvoke(new EventHandler(delegate
                {
                    this.toolStripStatusLabel2.Text = "SUCCESS";
                    this.toolStripStatusLabel2.ForeColor = System.Drawing.Color.Green;
                }));

            }
            else
            {
                this.statusStrip1.BeginInvoke(new EventHandler(delegate
                {
                    this.toolStripStatusLabel2.Text = "FAILURE";
                    this.toolStripStatusLabel2.ForeColor = System.Drawing.Color.Red;
                }));
            }
        }
        

        private void testConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A separate thread keeps the Modbus round trips off the UI thread. IsBackground lets
            // the process exit while a test is still waiting.
            var t = new Thread(IdentifyDevice);
            t.Priority = ThreadPriority.Lowest;
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Nothing happens for null. A saved code missing from the switches leaves its slot null
        /// before OnLoad. "TCP", "IPV4" and "IPV6" all open the TCP port, and any other ActiveComm
        /// opens nothing. Every exception, including a failed open, is swallowed.
        /// </summary>
        public void LoadCommSettings(UserPrefsCommunication userPrefsComm)
        {
            if (userPrefsComm != null)
            {
                try
                {
                    string[] serialPreferences = new string[5];
                    string[] tcpPreferences = new string[2];
                    if (userPrefsComm.SerialCommPreferences != null)
                    {
                        serialPreferences[0] = userPrefsComm.SerialCommPreferences.ComPort;
                        switch (userPrefsComm.SerialCommPreferences.Parity)
                        {
                            case "E": serialPreferences[1] = "Even"; break;
                            case "O": serialPreferences[1] = "Odd"; break;
                            case "N": serialPreferences[1] = "None"; break;
                        }

                        switch (userPrefsComm.SerialCommPreferences.StopBits)
                        {
                            case "1": serialPreferences[2] = "One"; break;
                            case "1.5": serialPreferences[2] = "OnePointFive"; break;
                            case "2": serialPreferences[2] = "Two"; break;
                        }

                        serialPreferences[3] = userPrefsComm.SerialCommPreferences.DataFormat;
                        serialPreferences[4] = userPrefsComm.SerialCommPreferences.BaudRate;
                    }

                    if (userPrefsComm.IPv4CommPreferences != null)
                    {
                        tcpPreferences[0] = userPrefsComm.IPv4CommPreferences.IPAddress;
                        tcpPreferences[1] = userPrefsComm.IPv4CommPreferences.Port;
                    }

                    serialPortHMI1.OnLoad(serialPreferences);
                    tcpPortHMI1.OnLoad(tcpPreferences);

                    if (userPrefsComm.ActiveComm == serial)
                    {
                        serialPortHMI1.OpenPort();
                        tabControl1.SelectTab(0);
                        ComModule.ComComponent.m_protocol = PortsContainer.serial;
                    }
                    else if (userPrefsComm.ActiveComm == tcp || userPrefsComm.ActiveComm == "IPV4" || userPrefsComm.ActiveComm == "IPV6")
                    {
                        tcpPortHMI1.OpenPort();
                        tabControl1.SelectTab(1);
                        ComModule.ComComponent.m_protocol = PortsContainer.tcp;
                    }
                }
                catch(Exception){}
            }
        }

        /// <summary>
        /// Starts from CreateDefault, so an unmatched parity or stop-bits name, or a step that
        /// throws, leaves the default value in place. The exception is swallowed and the object is
        /// still returned. With no tab selected, ActiveComm keeps its default.
        /// </summary>
        public UserPrefsCommunication GetCommSettings()
        {
            var userPrefsComm = UserPrefsCommunication.CreateDefault();
            try
            {
                userPrefsComm.SerialCommPreferences.ComPort = serialPortHMI1.PortManager.PortName;
                switch (serialPortHMI1.PortManager.Parity)
                {
                    case "Even": userPrefsComm.SerialCommPreferences.Parity = "E"; break;
                    case "Odd": userPrefsComm.SerialCommPreferences.Parity = "O"; break;
                    case "None": userPrefsComm.SerialCommPreferences.Parity = "N"; break;
                }

                switch (serialPortHMI1.PortManager.StopBits)
                {
                    case "One": userPrefsComm.SerialCommPreferences.StopBits = "1"; break;
                    case "OnePointFive": userPrefsComm.SerialCommPreferences.StopBits = "1.5"; break;
                    case "Two": userPrefsComm.SerialCommPreferences.StopBits = "2"; break;
                }
                userPrefsComm.SerialCommPreferences.DataFormat = serialPortHMI1.PortManager.DataBits;
                userPrefsComm.SerialCommPreferences.BaudRate = serialPortHMI1.PortManager.BaudRate;

                userPrefsComm.IPv4CommPreferences.IPAddress = tcpPortHMI1.PortManager.IPAddress;
                userPrefsComm.IPv4CommPreferences.Port = tcpPortHMI1.PortManager.Port;
                userPrefsComm.IPv4CommPreferences.MdbUnitId = "248";

                switch (tabControl1.SelectedIndex) 
                {
                    case 0: userPrefsComm.ActiveComm = PortsContainer.serial; break;
                    case 1: userPrefsComm.ActiveComm = PortsContainer.tcp; break;
                }
            }
            catch (Exception) { }

            return userPrefsComm;
        }

        public void OnClose()
        {
            serialPortHMI1.OnClose();
            tcpPortHMI1.OnClose();
        }

        private void startPollingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComModule.ComComponent.MessageExecutorMgr.OnConnected((byte)248);
        }

        private void stopPollingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComModule.ComComponent.MessageExecutorMgr.OnDisconnected();
        }

        /// <summary>
        /// Wired to SelectedIndexChanged of both baud combos, so the write happens as soon as an
        /// item is picked, on the UI thread. The write of 2 to 8504 runs whatever the first reply
        /// was, and only its reply decides which message appears.
        /// </summary>
        private void toolStripComboBox1_Validated(object sender, EventArgs e)
        {
            object[] responseValues = null;
            var cb = sender as ToolStripComboBox;
            if (cb == null) return;
            var bdr = cb.SelectedItem as string;
            if (bdr != null)
            {
                var value = this.TBREnum[bdr];
                try
                {
                    var paramValues = new object[]{ (byte)address, (ushort)cb.Tag, ushort.Parse(value, System.Globalization.NumberStyles.HexNumber)};
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                    paramValues = new object[] { (byte)address, 8504, 2 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                finally 
                {
                    if ( responseValues == null || (bool)responseValues[0] == false)
                    {
                        MessageBox.Show("Failed at device communication", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Restart device to apply modification and click OK", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by both baud menus, with the register taken from the menu's Tag. The matching
        /// baud text goes into the first drop-down item, which is the combo box.
        /// </summary>
        private void toolStripMenuNetBDR_DropDownOpened(object sender, EventArgs e)
        {
            var ti = sender as ToolStripMenuItem;
            if (ti == null) return;
            var paramValues = new object[] { (byte)address, (ushort)ti.Tag, 1 };
            var responseValues = ReadParameter.ProcessReadRequest(paramValues);
            if (responseValues != null)
            {
                foreach (var item in TBREnum)
                {
                    if (item.Value == responseValues[0].ToString())
                        ti.DropDownItems[0].Text = item.Key + " bps";
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread. 21584 goes to 1500, then 16384 to 63099, then 21072 to 1500, each
        /// only after the previous write succeeded. The error box appears when the last stored
        /// reply is missing or false.
        /// </summary>
        private void EraseFlash(object info)
        {
            object[] responseValues = null;
            try
            {
                var paramValues = new object[] { (byte)address, 1500, 21584 };
                responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 63099, 16384 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 1500, 21072 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
            }
            finally 
            {
                if (responseValues == null || (bool)responseValues[0] == false)
                {
                    MessageBox.Show("Failed at device communication", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread. Each write runs only if the previous reply reported success, so
        /// the first failure skips every later step, including the closing write to 1500, and the
        /// finally block shows the error box. The chain opens with 21584 and closes with 21072 on
        /// register 1500, as EraseFlash does.
        /// </summary>
        private void InitializeDevice(object info)
        {
            object[] responseValues = null;
            try
            {
                var paramValues = new object[] { (byte)address, 1500, 21584 };
                responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 3011, 6 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 3012, 4 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 2031, 4 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 2032, 49152 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }

                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 1505, 65535 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                    // The identification writes start only after this 10 s pause, which holds the
                    // pool thread. The pause follows only a successful write of 65535 to 1505.
                    System.Threading.Thread.Sleep(10000);
                }

                if (responseValues != null && (bool)responseValues[0])
                {
                    //convert the string to UTF8
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] bytes = encoding.GetBytes(identification);
                    int cnt = 0;

                    byte[] bWord = new byte[2];
                    // Sixteen registers, 3320 to 3335, hold 32 bytes. The bytes of identification
                    // fill them in order and the rest are written as zero, so text beyond 32 UTF-8
                    // bytes is never sent.
                    for (int register = 3320; register < 3336; register++)
                    {
                        // Copy two bytes from the string to a buffer
                        bWord[0] = (cnt < bytes.Length) ? bytes[cnt++] : (byte)0;
                        bWord[1] = (cnt < bytes.Length) ? bytes[cnt++] : (byte)0;
                        StringBuilder s = new StringBuilder();
                        // Convert.ToString with base 16 writes no leading zero, so each byte gives
                        // one or two hex digits, and the two are joined as text before parsing.
                        // For bytes 0x41 and 0x00 this gives "41" + "0" = "410". The check below
                        // widens that to "4100", i.e. 16640, with the first byte in the high half
                        // of the register.
                        s.Append(Convert.ToString(bWord[0], 16));
                        s.Append(Convert.ToString(bWord[1], 16));
                        // This is important for the last character. we need to add 0 to complete the code for one character
                        if (s.Length == 3 && s.ToString().EndsWith("0"))
                        {
                            s.Append("0");
                        }
                        paramValues = new object[] { (byte)address, register, ushort.Parse(s.ToString(), System.Globalization.NumberStyles.HexNumber) };
                        responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                    }
                }
                // Here responseValues is the reply for register 3335 only, since each pass of the
                // loop overwrites the reply of the register before it.
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 1500, 21072 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
            }
            finally 
            {
                if (responseValues == null || (bool)responseValues[0] == false)
                {
                    MessageBox.Show("Failed at device communication", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void toolStripMenuItemFCS_Click(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FactorySettings));
        }

        /// <summary>
        /// DiscoverNewServer refreshes the status strip whatever the reply to the 8002 write was.
        /// Only that write decides whether the error box appears.
        /// </summary>
        private void FactorySettings(object info)
        {
            object[] responseValues = null;
            try
            {
                var paramValues = new object[] { (byte)address, 8002, 64 };
                responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                this.DiscoverNewServer((byte)address, 1);
            }
            finally 
            {
                if (responseValues == null || (bool)responseValues[0] == false)
                {
                    MessageBox.Show("Failed at device communication", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Same chain rule as InitializeDevice, but it closes with 20299 on register 1500 instead
        /// of 21072. It also writes 2 to 8504, as the baud change does.
        /// </summary>
        private void EnableFMDebugMode(object info)
        {
            object[] responseValues = null;
            try
            {
                var paramValues = new object[] { (byte)address, 1500, 21584 };
                responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 63001, 1 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 8504, 2 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
                if (responseValues != null && (bool)responseValues[0])
                {
                    paramValues = new object[] { (byte)address, 1500, 20299 };
                    responseValues = WriteParameter.ProcessWriteRequest(paramValues);
                }
            }
            finally 
            {
                if (responseValues == null || (bool)responseValues[0] == false)
                {
                    MessageBox.Show("Failed at device communication", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the window waits for every reply.
        /// </summary>
        private void toolStripSplitButton1_ButtonClick(object sender, EventArgs e)
        {
            this.DiscoverNewServer((byte)address, 1);
        }

        private void enableDebugModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EnableFMDebugMode));
        }

        private void toolStripMenuItemInitialize_Click(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InitializeDevice));
        }

        private void toolStripMenuItemEraseFlash_Click(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EraseFlash));
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage != null && e.TabPage.Text != null && e.TabPage.Text.ToUpper() != null )
                ComModule.ComComponent.m_protocol = e.TabPage.Text.ToUpper();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The manager settings given here (COM3, 19200, 8 data bits, no parity, one stop bit,
        /// empty TCP address) are replaced by the shared managers in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            CommunicationPorts.SerialPort.SerialPortManager serialPortManager1 = new CommunicationPorts.SerialPort.SerialPortManager();
            CommunicationPorts.TCPPort.TCPPortManager tcpPortManager1 = new CommunicationPorts.TCPPort.TCPPortManager();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
            this.testConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableDebugModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.stopPollingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startPollingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuNetBDR = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripComboBoxNet = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripMenuKpdBDR = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripComboBoxKPD = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemEraseFlash = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemInitialize = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemFCS = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel5 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.serialPortHMI1 = new CommunicationPorts.SerialPort.SerialPortHMI();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tcpPortHMI1 = new CommunicationPorts.TCPPort.TCPPortHMI();
            this.statusStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripSplitButton1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel3,
            this.toolStripStatusLabel4,
            this.toolStripStatusLabel5});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1022, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(86, 17);
            this.toolStripStatusLabel1.Text = "No connection";
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.testConnectionToolStripMenuItem,
            this.enableDebugModeToolStripMenuItem,
            this.toolStripSeparator2,
            this.stopPollingToolStripMenuItem,
            this.startPollingToolStripMenuItem,
            this.toolStripSeparator1,
            this.toolStripMenuNetBDR,
            this.toolStripMenuKpdBDR,
            this.toolStripSeparator3,
            this.toolStripMenuItemEraseFlash,
            this.toolStripMenuItemInitialize,
            this.toolStripMenuItemFCS});
            this.toolStripSplitButton1.Image = Properties.Resources.icon_small_settings1;
            this.toolStripSplitButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            this.toolStripSplitButton1.Size = new System.Drawing.Size(32, 20);
            this.toolStripSplitButton1.Text = "toolStripSplitButton1";
            this.toolStripSplitButton1.ButtonClick += new System.EventHandler(this.toolStripSplitButton1_ButtonClick);
            // 
            // testConnectionToolStripMenuItem
            // 
            this.testConnectionToolStripMenuItem.Name = "testConnectionToolStripMenuItem";
            this.testConnectionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
            this.testConnectionToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.testConnectionToolStripMenuItem.Text = "Test Connection";
            this.testConnectionToolStripMenuItem.Click += new System.EventHandler(this.testConnectionToolStripMenuItem_Click);
            // 
            // enableDebugModeToolStripMenuItem
            // 
            this.enableDebugModeToolStripMenuItem.Name = "enableDebugModeToolStripMenuItem";
            this.enableDebugModeToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.enableDebugModeToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.enableDebugModeToolStripMenuItem.Text = "Enable DebugMode";
            this.enableDebugModeToolStripMenuItem.Click += new System.EventHandler(this.enableDebugModeToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(217, 6);
            // 
            // stopPollingToolStripMenuItem
            // 
            this.stopPollingToolStripMenuItem.Name = "stopPollingToolStripMenuItem";
            this.stopPollingToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.stopPollingToolStripMenuItem.Text = "StopPolling";
            this.stopPollingToolStripMenuItem.Click += new System.EventHandler(this.stopPollingToolStripMenuItem_Click);
            // 
            // startPollingToolStripMenuItem
            // 
            this.startPollingToolStripMenuItem.Name = "startPollingToolStripMenuItem";
            this.startPollingToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.startPollingToolStripMenuItem.Text = "StartPolling";
            this.startPollingToolStripMenuItem.Click += new System.EventHandler(this.startPollingToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(217, 6);
            // 
            // toolStripMenuNetBDR
            // 
            this.toolStripMenuNetBDR.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBoxNet});
            this.toolStripMenuNetBDR.Name = "toolStripMenuNetBDR";
            this.toolStripMenuNetBDR.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuNetBDR.Text = "Network Bdr";
            this.toolStripMenuNetBDR.DropDownOpened += new System.EventHandler(this.toolStripMenuNetBDR_DropDownOpened);
            // 
            // toolStripComboBoxNet
            // 
            this.toolStripComboBoxNet.Items.AddRange(new object[] {
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "250000"});
            this.toolStripComboBoxNet.Name = "toolStripComboBoxNet";
            this.toolStripComboBoxNet.Size = new System.Drawing.Size(121, 23);
            this.toolStripComboBoxNet.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBox1_Validated);
            // 
            // toolStripMenuKpdBDR
            // 
            this.toolStripMenuKpdBDR.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBoxKPD});
            this.toolStripMenuKpdBDR.Name = "toolStripMenuKpdBDR";
            this.toolStripMenuKpdBDR.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuKpdBDR.Text = "Keypad Bdr";
            this.toolStripMenuKpdBDR.DropDownOpened += new System.EventHandler(this.toolStripMenuNetBDR_DropDownOpened);
            // 
            // toolStripComboBoxKPD
            // 
            this.toolStripComboBoxKPD.Items.AddRange(new object[] {
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "250000"});
            this.toolStripComboBoxKPD.Name = "toolStripComboBoxKPD";
            this.toolStripComboBoxKPD.Size = new System.Drawing.Size(121, 23);
            this.toolStripComboBoxKPD.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBox1_Validated);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(217, 6);
            // 
            // toolStripMenuItemEraseFlash
            // 
            this.toolStripMenuItemEraseFlash.Name = "toolStripMenuItemEraseFlash";
            this.toolStripMenuItemEraseFlash.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuItemEraseFlash.Text = "Erase Flash";
            this.toolStripMenuItemEraseFlash.Click += new System.EventHandler(this.toolStripMenuItemEraseFlash_Click);
            // 
            // toolStripMenuItemInitialize
            // 
            this.toolStripMenuItemInitialize.Name = "toolStripMenuItemInitialize";
            this.toolStripMenuItemInitialize.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuItemInitialize.Text = "Initialize Device";
            this.toolStripMenuItemInitialize.Click += new System.EventHandler(this.toolStripMenuItemInitialize_Click);
            // 
            // toolStripMenuItemFCS
            // 
            this.toolStripMenuItemFCS.Name = "toolStripMenuItemFCS";
            this.toolStripMenuItemFCS.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuItemFCS.Text = "Factory Settings";
            this.toolStripMenuItemFCS.Click += new System.EventHandler(this.toolStripMenuItemFCS_Click);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel5
            // 
            this.toolStripStatusLabel5.Name = "toolStripStatusLabel5";
            this.toolStripStatusLabel5.Size = new System.Drawing.Size(0, 17);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 22);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1022, 414);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.serialPortHMI1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.tabPage1.Size = new System.Drawing.Size(1014, 388);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Serial";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // serialPortHMI1
            // 
            this.serialPortHMI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.serialPortHMI1.Location = new System.Drawing.Point(3, 3);
            this.serialPortHMI1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.serialPortHMI1.Name = "serialPortHMI1";
            serialPortManager1.BaudRate = "19200";
            serialPortManager1.DataBits = "8";
            serialPortManager1.Parity = "None";
            serialPortManager1.PortName = "COM3";
            serialPortManager1.StopBits = "One";
            this.serialPortHMI1.PortManager = serialPortManager1;
            this.serialPortHMI1.Size = new System.Drawing.Size(1008, 382);
            this.serialPortHMI1.TabIndex = 0;
            this.serialPortHMI1.onPortIsOpen += new SerialPort.PortDefinition.PortHMI.PortIsOpenHandler(this.OnPortIsOpen);
            this.serialPortHMI1.onPortIsClosed += new SerialPort.PortDefinition.PortHMI.PortIsClosedHandler(this.OnPortIsClosed);
            this.serialPortHMI1.onSetActiveComPort += new SerialPort.PortDefinition.PortHMI.SetActiveComPortHandler(this.OnSetActiveComPort);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.tcpPortHMI1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.tabPage2.Size = new System.Drawing.Size(1014, 388);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "TCP";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // tcpPortHMI1
            // 
            this.tcpPortHMI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcpPortHMI1.Location = new System.Drawing.Point(3, 3);
            this.tcpPortHMI1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tcpPortHMI1.Name = "tcpPortHMI1";
            tcpPortManager1.IPAddress = "";
            tcpPortManager1.Port = "";
            this.tcpPortHMI1.PortManager = tcpPortManager1;
            this.tcpPortHMI1.Size = new System.Drawing.Size(1008, 382);
            this.tcpPortHMI1.TabIndex = 0;
            this.tcpPortHMI1.onPortIsOpen += new SerialPort.PortDefinition.PortHMI.PortIsOpenHandler(this.OnPortIsOpen);
            this.tcpPortHMI1.onPortIsClosed += new SerialPort.PortDefinition.PortHMI.PortIsClosedHandler(this.OnPortIsClosed);
            this.tcpPortHMI1.onSetActiveComPort += new SerialPort.PortDefinition.PortHMI.SetActiveComPortHandler(this.OnSetActiveComPort);
            // 
            // PortsContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "PortsContainer";
            this.Size = new System.Drawing.Size(1022, 436);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
