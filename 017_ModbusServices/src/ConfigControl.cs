/*
 * Lets a user edit and test a Modbus connection over serial, TCP/IPv4 or TCP/IPv6, keeping the
 * values in a CommunicationConfig. updateView copies the config into the controls. validate checks
 * the fields of the chosen protocol, copies every field back, pushes them to ComModule and sets
 * the active protocol. Radio buttons and tabs mirror each other, and the radio handlers detach the
 * tab handler while they switch tabs so the two don't trigger each other. The Test button builds a
 * temporary port from the selected tab and reads one parameter, or probes through an ATVDevice
 * when the serial baud is Auto.
 */
using System;
using System.Windows.Forms;
using ModbusServices.ParametersAcc;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Security;
using System.Collections.Generic;
using static ModbusServices.Properties.Resources;
using System.Drawing;
using CommunicationPorts.SerialPort;
using log4net;
using CommunicationPorts.TCPPort;
using FileManager;

namespace ModbusServices
{
    public partial class ConfigControl : UserControl
    {
        /// <summary>
        /// Values stored in m_cp2102NMode. The mode combo lists its items in a different order, so
        /// validate maps indexes through cp2102NModeOfItem, and that map never yields
        /// PoweredUMASBasic or UnpoweredUMASBasic.
        /// </summary>
        public enum CP2102NMode
        {
            UnpoweredModbus = 0,
            PoweredModbus = 1,
            FirmwareBasic = 2,
            PoweredUMASBasic = 3,
            UnpoweredUMASBasic =4,
            Wscope5V = 5,
            Wscope3_3V = 6,
            Unknown = 7
        }

        #region private Members

        /// <summary>
        /// Mirrors the Enabled state of the mode combo. It gates the mode-change callback and is
        /// exposed as CP2102NEnabled.
        /// </summary>
        private bool m_cp2102NEnabled = false;
        /// <summary>
        /// Changed only by validate, so CP2102NSelectedMode reports the mode as of the last
        /// successful validation.
        /// </summary>
        private CP2102NMode m_cp2102NMode = CP2102NMode.Unknown;
        // The mode of each item of the mode combo; the enum names no "Firmware Advanced Keypad".
        private static readonly CP2102NMode[] cp2102NModeOfItem = { CP2102NMode.UnpoweredModbus, CP2102NMode.PoweredModbus, CP2102NMode.FirmwareBasic, CP2102NMode.Wscope5V, CP2102NMode.Wscope3_3V, CP2102NMode.Unknown };
        /// <summary>
        /// Port names for which the mode combo is enabled; set by SetCP2102NPortNames.
        /// </summary>
        private List<string> m_cp2102NPorts = new List<string>();
        /// <summary>
        /// Both fonts come from the control's font and mark the selected protocol's radio button in
        /// bold.
        /// </summary>
        private Font regularFont = null;
        private Font boldFont = null;
        /// <summary>
        /// Shared ComModule instance whose port and Modbus managers the Test button reuses and
        /// changes.
        /// </summary>
        ComModule m_comModule = null;
        private CommunicationConfig m_config = new CommunicationConfig();

        /// <summary>
        /// Parameter address sent, as a string, in the test read of buttonPing_Click.
        /// </summary>
        private const int usedParamAdd = 9001;
        /// <summary>
        /// Set by setCP2102NModeChangeCallback and called with the raw combo index, not a
        /// CP2102NMode value.
        /// </summary>
        private Action<int> m_cp2102nModeChanged = null;
        /// <summary>
        /// Both certificates are only passed on to the DiscoveryForm opened by
        /// buttonDiscover_Click.
        /// </summary>
        private byte[] m_publicCert = null;
        private byte[] m_privateCert = null;

        #endregion

        #region public members

        #region Properties

        public bool CP2102NEnabled => m_cp2102NEnabled;
        public CP2102NMode CP2102NSelectedMode => m_cp2102NMode;
        public byte[] PublicCert { set => m_publicCert = value; }
        public byte[] PrivateCert { set => m_privateCert = value; }

        #endregion

        #region Constructor
        public ConfigControl()
        {
            // Must come first: the fonts and Init below use controls and the Font that it sets up.
            InitializeComponent();

            regularFont = new Font(this.Font, FontStyle.Regular);
            boldFont = new Font(this.Font, FontStyle.Bold);

            m_comModule = ComModule.ComComponent;
            // Fills the port list and shows the default CommunicationConfig. ConfigControl_Load
            // shows the config again later.
            Init();
        }
        #endregion
        #region others
        public void setCP2102NModeChangeCallback(Action<int> cp2102nModeChanged)
        {
            m_cp2102nModeChanged = cp2102nModeChanged;
        }

        /// <summary>
        /// Port names are loaded before updateView so that the stored ComPort can match an item of
        /// the drop-down list.
        /// </summary>
        public void Init()
        {
            SetPortNameValues();
            updateView();
        }

        public CommunicationConfig CommunicationConfiguration
        {
            get { return m_config; }
            set
            {
                // Does not refresh the controls. The new values appear only on the next updateView
                // call, for example from ConfigControl_Load.
                m_config = value;     
            }
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        private void updateView()
        {

            if (m_config == null) return;

            // Default selection, overwritten at the end if the config holds a valid index. Setting
            // it raises the mode callback while the combo is enabled.
            comboBoxCP2102NMode.SelectedIndex = 0;
            ipv4PortTextBox.Text = m_config.Ipv4Port;
            ipv4AddrTextBox.Text = m_config.Ipv4Address;

            comboBoxComPort.Text = m_config.ComPort;

            // A stored custom rate that is not in the list is appended, so that setting Text can
            // select it. For example, "14400" is added and shown, while "0" stands for Auto and is
            // never added.
            if (!cboBaud.Items.Contains(m_config.Baudrate) && !m_config.Baudrate.Equals("0"))
            {
                cboBaud.Items.Add(m_config.Baudrate);
            }

            cboBaud.Text = !m_config.Baudrate.Equals("0") ? m_config.Baudrate : "Auto";
            cboParity.Text = m_config.Parity;
            cboStop.Text = m_config.StopBits;
            cboData.Text = m_config.DataFormat;
            mdbAddrSrltextBox.Text = m_config.SerialMdbAddress;
            ipv6MdbAddrTextBox.Text = m_config.Ipv6MdbAddress;
            ipv4MdbAddrTextBox.Text = m_config.Ipv4MdbAddress;
            ipv6AddrTextBox.Text = m_config.Ipv6Address;
            ipv6PortTextBox.Text = m_config.Ipv6Port;

             // Checking a radio button also runs its CheckedChanged handler, which selects the
             // matching tab. Any protocol other than SERIAL or IPV6 falls to the IPv4 branch.
             if (m_config.Protocol == CommunicationPorts.PortDefinition.PortType.SERIAL.ToString())
            {
                ipv4RadioButton.Checked = false;
                mdbRadioButton.Checked = true;
                ipv6RadioButton.Checked = false;
                ipv4RadioButton.Font = regularFont;
                mdbRadioButton.Font = boldFont;
                ipv6RadioButton.Font = regularFont; 
            }
             else if (m_config.Protocol == CommunicationPorts.PortDefinition.PortType.IPV6.ToString())
            {
                mdbRadioButton.Checked = false;
                ipv4RadioButton.Checked = false;
                ipv6RadioButton.Checked = true;
                ipv4RadioButton.Font = regularFont;
                mdbRadioButton.Font = regularFont;
                ipv6RadioButton.Font = boldFont; 
            }
            else
            {
                ipv4RadioButton.Checked = true;
                mdbRadioButton.Checked = false;
                ipv6RadioButton.Checked = false;
                ipv4RadioButton.Font = boldFont;
                mdbRadioButton.Font = regularFont;
                ipv6RadioButton.Font = regularFont; 
            }

            int index = 0;
            // Non-numeric or out-of-range values keep index 0. For example, "3" selects "Wscope
            // 5V".
            if (int.TryParse(m_config.CP2102NMode, out index) && index >= 0 && index < comboBoxCP2102NMode.Items.Count)
                comboBoxCP2102NMode.SelectedIndex = index;
        }

        /// <summary>
        /// Returns No without changes when there is no config or the active protocol's fields fail
        /// their check; the check methods show their own error box. On OK the config holds all
        /// fields of all three tabs, not only the chosen one.
        /// </summary>
        public DialogResult validate()
        {
            bool IsValidate;
            DialogResult res = DialogResult.No;

            if (m_config == null) return res;

            if (ipv4RadioButton.Checked)
                IsValidate = CheckIPParameters(ipv4AddrTextBox.Text, ipv4PortTextBox.Text, ipv4MdbAddrTextBox.Text);
            else if (mdbRadioButton.Checked)
            {
                IsValidate = CheckSerialParameters();
            }
            else
            {
                IsValidate = CheckIPParameters(ipv6AddrTextBox.Text, ipv6PortTextBox.Text, ipv6MdbAddrTextBox.Text);
            }

            if (IsValidate)
            {
                m_config.ComPort = comboBoxComPort.Text;
                // Index 0 is "Auto" and is stored as "0", the inverse of updateView's mapping.
                m_config.Baudrate = cboBaud.SelectedIndex!=0? cboBaud.Text : "0";
                m_config.DataFormat = cboData.Text;
                m_config.Parity = cboParity.Text;
                m_config.StopBits = cboStop.Text;
                m_config.SerialMdbAddress = mdbAddrSrltextBox.Text;
                m_config.Ipv4Address = ipv4AddrTextBox.Text;
                m_config.Ipv4Port = ipv4PortTextBox.Text;
                m_config.Ipv4MdbAddress = ipv4MdbAddrTextBox.Text;
                m_config.Ipv6Address = ipv6AddrTextBox.Text;
                m_config.Ipv6Port = ipv6PortTextBox.Text;
                m_config.Ipv6MdbAddress = ipv6MdbAddrTextBox.Text;

                // Every field goes to ComModule even though only one protocol is made active
                // below.
                ComModule.loadFullConfig(m_config.Baudrate, m_config.DataFormat, m_config.Parity,
                    m_config.StopBits, m_config.ComPort, m_config.SerialMdbAddress,
                    m_config.Ipv4Address, m_config.Ipv4Port, m_config.Ipv4MdbAddress, m_config.Ipv6Address, m_config.Ipv6Port, m_config.Ipv6MdbAddress);

                if (mdbRadioButton.Checked)
                {
                    m_config.Protocol = CommunicationPorts.PortDefinition.PortType.SERIAL.ToString();
                    ComModule.SetActiveComm(m_config.Protocol);                    
                }
                else if (ipv4RadioButton.Checked)
                {
                    m_config.Protocol = CommunicationPorts.PortDefinition.PortType.IPV4.ToString();
                    ComModule.SetActiveComm(m_config.Protocol);
                }
                else
                {
                    m_config.Protocol = CommunicationPorts.PortDefinition.PortType.IPV6.ToString();
                    ComModule.SetActiveComm(m_config.Protocol);
                }
                // The mode combo's items are not in the enum's order.
                m_cp2102NMode = cp2102NModeOfItem[comboBoxCP2102NMode.SelectedIndex];
                // cp2102NModeOfItem needs a selected item, which updateView provides by always
                // setting an index first.
                res = DialogResult.OK;
            }
            return res;
        }




        //=====================================================================

        private bool CheckScriptFile(string fullFilePathName)
        {
            bool correct = true;

            if (!System.IO.File.Exists(fullFilePathName))
            {
                MessageBox.Show("The script file doesn't exist", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                correct = false;
            }

            return correct;
        }

        /// <summary>
        /// Set values of the ComPort combobox
        /// </summary>
        /// <returns></returns>
        public bool SetPortNameValues()
        {
            // Rebuilds the list from the system's current serial port names and returns false when
            // none exist.
            comboBoxComPort.Items.Clear();
            string[] SerialPorts = System.IO.Ports.SerialPort.GetPortNames();

            // Add all port names to the combo box:
            foreach (string port in SerialPorts)
            {
                comboBoxComPort.Items.Add(port);
            }

            if (comboBoxComPort.Items.Count != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy. A null argument leaves the
        /// previous list emptied.
        /// </summary>
        public void SetCP2102NPortNames(List<string> cp2102NPorts)
        {
            m_cp2102NPorts.Clear();
            if (cp2102NPorts != null)
                m_cp2102NPorts = cp2102NPorts;
        }

        /// <summary>
        /// Set default values
        /// </summary>
        private void SetValues()
        {
            // These are list indexes: baud index 1 is "4800", parity index 1 is "Even", stop index
            // 0 is "One" and data index 1 is "8".
            cboBaud.SelectedIndex = 1;
            cboParity.SelectedIndex = 1;
            cboStop.SelectedIndex = 0;
            cboData.SelectedIndex = 1;
            comboBoxCP2102NMode.SelectedIndex = 0;
        }

        /// <summary>
        /// Click on the button to prove that connection is possible
        /// Use to create a modbus connection
        /// </summary>
        private void buttonPing_Click(object sender, EventArgs e)
        {
            // Closes any open port, swaps in the entered Modbus address, runs one test and then
            // restores the old address. The result is shown as the ok or not-ok image; a failed
            // field check leaves port null and shows not-ok.
            this.Cursor = Cursors.WaitCursor;

            bool IsConnected = false;
            // The request holds 0xF8, the parameter address 9001 and "1". A result with more than
            // one element counts as connected.
            object[] Param = { (byte)0xF8, usedParamAdd.ToString(), 1.ToString() };
            pictureBoxPing.Image = null;

            if (m_comModule.PortManager != null)
                m_comModule.PortManager.ClosePort();

            byte oldAddr = m_comModule.ModbusManager.ModbusLocalClient.ModbusAddress;
            CommunicationPorts.PortDefinition.ComPort port = null;
            byte mdbAddr;

            // The tab is chosen by its caption, so renaming the "Serial" or "TCP/IPv4" tab in the
            // designer changes which branch runs.
            if (tabControlMdb.SelectedTab.Text.CompareTo("Serial") == 0)
            {
                // Byte.TryParse also rejects addresses above 255, which the regex in
                // CheckSerialParameters lets through, for example "300".
                if (CheckSerialParameters() && Byte.TryParse(mdbAddrSrltextBox.Text, out mdbAddr))
                {
                    m_comModule.ModbusManager.ModbusLocalClient.ModbusAddress = mdbAddr;
                    port = new SerialPortManager();
                    SerialPortManager tmpPort = (SerialPortManager) port;
                    tmpPort.StopBits = cboStop.Text;
                    tmpPort.Parity = cboParity.Text;
                    tmpPort.DataBits = cboData.Text;
                    tmpPort.BaudRate = cboBaud.Text;
                    tmpPort.PortName = comboBoxComPort.Text;
                }
            }

            else if (tabControlMdb.SelectedTab.Text.CompareTo("TCP/IPv4") == 0)
            {
                if (CheckIPParameters(ipv4AddrTextBox.Text, ipv4PortTextBox.Text, ipv4MdbAddrTextBox.Text) && Byte.TryParse(ipv4MdbAddrTextBox.Text, out mdbAddr))
                {
                    m_comModule.ModbusManager.ModbusLocalClient.ModbusAddress = mdbAddr;
                    port = new TCPPortManager();
                    TCPPortManager tmpPort = (TCPPortManager)port;
                    tmpPort.IPAddress = ipv4AddrTextBox.Text;
                    tmpPort.Port = ipv4PortTextBox.Text;
                }
            }
            else
            {
                if (CheckIPParameters(ipv6AddrTextBox.Text, ipv6PortTextBox.Text, ipv6MdbAddrTextBox.Text) && Byte.TryParse(ipv6MdbAddrTextBox.Text, out mdbAddr))
                {
                    m_comModule.ModbusManager.ModbusLocalClient.ModbusAddress = mdbAddr;
                    port = new TCPPortManager();
                    TCPPortManager tmpPort = (TCPPortManager)port;
                    tmpPort.IPAddress = ipv6AddrTextBox.Text;
                    tmpPort.Port = ipv6PortTextBox.Text;
                }
            }

            if (port != null)
            {
                // The test port becomes the active port of the ModbusManager and is only closed,
                // not replaced, afterwards.
                m_comModule.ModbusManager.SetComPortAsActive(port);
                if (!tabControlMdb.SelectedTab.Text.Equals("Serial") || !cboBaud.Text.Equals("Auto"))
                {
                    if (port.OpenPort())
                    {
                        object[] tmpReturn = ReadParameter.ProcessReadRequest(Param);

                        if (tmpReturn != null)
                        {
                            if (tmpReturn.Length > 1)
                                IsConnected = true;
                        }
                        port.ClosePort();
                    }

                }
                else  // Serial port auto detect
                {
                    // Port and parity come from m_config, not the combos. ComPort is kept in step
                    // by comboBoxComPort_SelectedIndexChanged, but Parity changes only in
                    // validate.
                    ATVLib.ATVDevice dev = new ATVLib.ATVDevice(null, null);
                    dev.ComPort = m_config.ComPort;
                    if (m_config.Parity.Equals("Even")) dev.ComParity = 1;
                    else if (m_config.Parity.Equals("Odd")) dev.ComParity = 2;
                    else dev.ComParity = 0;
                    dev.ComDataBits = 8;
                    dev.ComStopBits = ATVLib.Device.EStopBits.One;
                    // A speed of 0 lets OpenCom search for the rate. The result codes 0 and 2 are
                    // both treated as success.
                    dev.ComSpeed = 0;
                    int res = dev.OpenCom(false);
                    if (res == 0 || res == 2)
                    {
                        IsConnected = true;
                        // Starts at 1 to skip "Auto". When a listed rate matches the found speed,
                        // that item is selected; the found speed is always written to m_config.
                        for (int i = 1; i < cboBaud.Items.Count; i++)
                        {
                            if (cboBaud.Items[i].Equals(dev.ComSpeed.ToString()))
                            {
                                cboBaud.SelectedIndex= i;
                                break;
                            }
                        }
                        m_config.Baudrate = dev.ComSpeed.ToString();

                    }
                    dev.CloseCom();
                }
            }

            if (IsConnected)
            {
                pictureBoxPing.Image = global::ModbusServices.Properties.Resources.testok;
            }
            else
            {
                pictureBoxPing.Image = global::ModbusServices.Properties.Resources.testnok;
            }

            m_comModule.ModbusManager.ModbusLocalClient.ModbusAddress = oldAddr;
            this.Cursor = Cursors.Default;
        }

        private bool CheckSerialParameters()
        {
            bool correct = false;
            int ignored = 0;

            // The Modbus address must be 1 to 3 digits, so "999" passes while "1000" or "" fail.
            if (string.IsNullOrEmpty(comboBoxComPort.Text) || string.IsNullOrEmpty(cboBaud.Text)
                || string.IsNullOrEmpty(cboData.Text) || string.IsNullOrEmpty(cboParity.Text) || string.IsNullOrEmpty(cboStop.Text)
                || !Regex.Match(mdbAddrSrltextBox.Text, "^\\d{1,3}$").Success)
            {
                MessageBox.Show("Serial com parameters are incorrect", "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            else if(cboBaud.SelectedIndex!=0 && !int.TryParse(cboBaud.Text, out ignored))
            { 
                MessageBox.Show("Custom serial baud rate is invalid, please enter an integer value", "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            else
            {
                correct = true;
            }
            return correct;
        }

        /// <summary>
        /// IPAddress.TryParse accepts both IPv4 and IPv6 text, so the IPv4 and IPv6 tabs share this
        /// check. Each failed step shows its own message, and the port regex allows 1 to 5 digits,
        /// so "99999" passes.
        /// </summary>
        private bool CheckIPParameters(string ipAddressStr, string ipPortStr, string mdbAddressStr)
        {
            bool correct = false;

            if (!string.IsNullOrEmpty(ipAddressStr))
            {
                IPAddress ipAddress;
                if (IPAddress.TryParse(ipAddressStr, out ipAddress))
                {
                    if (!string.IsNullOrEmpty(ipPortStr))
                    {
                        if (Regex.Match(ipPortStr, "^\\d{1,5}$").Success)
                        {
                            if (Regex.Match(mdbAddressStr, "^\\d{1,3}$").Success)
                            {
                                correct = true;
                            }
                            else
                            {
                                MessageBox.Show("The modbus port number is not correct", "Error",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            MessageBox.Show("The TCP port number is not correct", "Error", MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show("The TCP port number is not set", "Error", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("The IP adress is not correct", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("No IP Address entered", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return correct;
        }

        /// <summary>
        /// Update radio button when user change com protocol tab
        /// </summary>
        private void tabControlMdb_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Reset comm test
            pictureBoxPing.Image = null;

            // Checking the radio runs its handler, which reselects this same tab with this handler
            // detached, so there is no loop.
            switch (tabControlMdb.SelectedIndex)
            {
                case 0:
                    mdbRadioButton.Checked = true;
                    break;
                case 1:
                    ipv4RadioButton.Checked = true;
                    break;
                case 2:
                    ipv6RadioButton.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Update tab when user change radio button
        /// </summary>
        private void DiscoRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Detached so that SelectTab does not run tabControlMdb_SelectedIndexChanged and
            // re-check the radios. These handlers ignore Checked and also run when a button is
            // being unchecked.
            tabControlMdb.SelectedIndexChanged -= tabControlMdb_SelectedIndexChanged;
            tabControlMdb.SelectTab(2);
            tabControlMdb.SelectedIndexChanged += tabControlMdb_SelectedIndexChanged;
            ipv4RadioButton.Font = regularFont;
            mdbRadioButton.Font = regularFont;
            ipv6RadioButton.Font = boldFont; 
        }

        /// <summary>
        /// Update tab when user change radio button
        /// </summary>
        private void ipRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            tabControlMdb.SelectedIndexChanged -= tabControlMdb_SelectedIndexChanged;
            tabControlMdb.SelectTab(1);
            tabControlMdb.SelectedIndexChanged += tabControlMdb_SelectedIndexChanged;
            ipv4RadioButton.Font = boldFont;
            mdbRadioButton.Font = regularFont;
            ipv6RadioButton.Font = regularFont; 
        }

        /// <summary>
        /// Update tab when user change radio button
        /// </summary>
        private void mdbRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            tabControlMdb.SelectedIndexChanged -= tabControlMdb_SelectedIndexChanged;
            tabControlMdb.SelectTab(0);
            tabControlMdb.SelectedIndexChanged += tabControlMdb_SelectedIndexChanged;
            ipv4RadioButton.Font = regularFont;
            mdbRadioButton.Font = boldFont;
            ipv6RadioButton.Font = regularFont; 
        }

        /// <summary>
        /// Shows any config assigned through CommunicationConfiguration after construction.
        /// </summary>
        private void ConfigControl_Load(object sender, EventArgs e)
        {
            updateView();
        }

        private void buttonDiscover_Click(object sender, EventArgs e)
        {
            DiscoveryForm discoveryForm = new DiscoveryForm();
            discoveryForm.PublicCert =  m_publicCert;
            discoveryForm.PrivateCert = m_privateCert;
            // Only an OK result replaces the IPv6 address. The form is disposed either way.
            if (discoveryForm.ShowDialog(this)== DialogResult.OK)
            {
                 ipv6AddrTextBox.Text = discoveryForm.SelectedIpv6Address;
            }
            discoveryForm.Dispose();
        }
        /// <summary>
        /// Switch the baud rate combo box to text mode when "Custom" is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboBaud_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Every commit returns the combo to list mode first, so only choosing "Custom" leaves
            // it editable.
            cboBaud.DropDownStyle = ComboBoxStyle.DropDownList;
            int i = cboBaud.SelectedIndex;
            if (i == -1)
            {
                return;
            }
            string item = cboBaud.Items[i] as string;
            if (item == null)
            {
                return;
            }
            if (item == "Custom")
            {
                // Change-over to a manually editable text part
                cboBaud.DropDownStyle = ComboBoxStyle.DropDown;
            }
        }
        /// <summary>
        /// Accept or abort a custom baud rate typed in text mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboBaud_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (cboBaud.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    // text edit mode: add new item and switch back to list mode
                    string text = cboBaud.Text;
                    int ignoredInt;
                    // Only integer text is accepted. It is appended and selected even when it
                    // matches an existing item, for example typing "9600" adds a second "9600".
                    // Non-numeric text keeps the box in edit mode.
                    if( int.TryParse(text, out ignoredInt) ){
                        cboBaud.Items.Add(text);
                        cboBaud.DropDownStyle = ComboBoxStyle.DropDownList;
                        cboBaud.SelectedIndex = cboBaud.Items.Count - 1;
                    }
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Abort editing, go back to list mode
                if (cboBaud.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    cboBaud.DropDownStyle = ComboBoxStyle.DropDownList;
                    cboBaud.SelectedText = "Custom";
                }
            }
        }

        private void comboBoxComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The mode combo and its label are enabled only for ports that SetCP2102NPortNames
            // listed.
            if (comboBoxComPort.SelectedItem != null)
                comboBoxCP2102NMode.Enabled = m_cp2102NPorts.Contains(comboBoxComPort.SelectedItem.ToString());
            else
                comboBoxCP2102NMode.Enabled = false;
            m_cp2102NEnabled = comboBoxCP2102NMode.Enabled;
            labelCP2102NMode.Enabled = comboBoxCP2102NMode.Enabled;
            // Writes straight into m_config before any validate call, which the Auto-baud probe in
            // buttonPing_Click depends on.
            m_config.ComPort = comboBoxComPort.Text;
        }

        private void comboBoxCP2102NMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Passes the combo index, whose order differs from CP2102NMode. Nothing is reported
            // while the combo is disabled.
            if (m_cp2102nModeChanged != null && m_cp2102NEnabled)
                m_cp2102nModeChanged(comboBoxCP2102NMode.SelectedIndex);
        }

        #endregion

        #endregion
    }
}
