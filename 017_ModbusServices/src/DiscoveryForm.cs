/*
 * Lists drives found by IPv6 discovery so the user can pick one, showing each drive's status and
 * letting the user switch its localize signal on and off. Discovery callbacks arrive on another
 * thread and are moved onto the UI thread with BeginInvoke, where each new drive is queried for
 * its status over Modbus/TCP and added to the list. A refresh notification queries every known
 * drive again. The Localize button opens a separate ATVDevice connection per row, caches it, and
 * FormatRow redraws rows from that cache. On closing, discovery stops, cached connections are
 * closed and the focused row's address is kept in SelectedIpv6Address.
 */
using BrightIdeasSoftware;
using DiscoveryIpv6;
using ModbusProtocol;
using ModbusServices.DriveApplications;
using ModbusServices.ParametersAcc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using ModbusServices.ZallanexIdentification;
using ModbusServices.FMP;
using ModbusServices.Keypad;
using ATVLib;

namespace ModbusServices
{
    public class DiscoveryForm : Form
    {
        private Button buttonOK;
        private Button buttonCancel;
        private ObjectListView objectListViewDevices;
        private Panel panel1;
        private Panel panel2;
        private OLVColumn olvColumnLocalize;
        private OLVColumn olvColumnCommRef;
        private OLVColumn olvColumnHMIS;
        private OLVColumn olvColumnDevName;
        private OLVColumn olvColumnIP;
        private ImageList imageListDevices;
        private ImageList imageListStatus;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Discovered drives keyed by IPv6Addr; a notification for an address already present is
        /// ignored, so each drive appears once in the list.
        /// </summary>
        private Dictionary<string, DiscoveryIpv6.IDiscoveredItem> m_discoveredItemsDic = new Dictionary<string, DiscoveryIpv6.IDiscoveredItem>();
        /// <summary>
        /// Started in the constructor and stopped and released in FormClosing.
        /// </summary>
        private DiscoveryIpv6Client m_discoveryClient=null;
        private string m_selectedIpv6Address = string.Empty;
        /// <summary>
        /// Both certificates are handed to each ATVDevice when its Localize button is first
        /// clicked, so they must be set before that.
        /// </summary>
        private byte[] m_publicCert = null;
        private byte[] m_privateCert = null;
        /// <summary>
        /// Open localize connections keyed by the text of the row's IPv6 cell; only connections
        /// that opened are stored, and all are closed when the form closes.
        /// </summary>
        private Dictionary<string, ATVDevice> m_devicesDictionary = new Dictionary<string, ATVDevice>(); 
        private IContainer components = null;

        /// <summary>
        /// Filled in FormClosing from the focused row, whichever way the form is closed, including
        /// Cancel.
        /// </summary>
        public string SelectedIpv6Address { get => m_selectedIpv6Address; set => m_selectedIpv6Address = value; }
        public byte[] PublicCert { set => m_publicCert = value; }
        public byte[] PrivateCert { set => m_privateCert = value; }

        /// <summary>
        /// The list view must be configured before discovery starts, because callbacks may begin
        /// adding rows right away.
        /// </summary>
        public DiscoveryForm()
        {
            InitializeComponent();
            InitializeListView();
            m_discoveryClient = new DiscoveryIpv6Client();
            m_discoveryClient.OnNotifyNewItemClbk += DiscoveryClient_OnNotifyNewItemClbk;
            m_discoveryClient.OnNotifyRefreshClbk += DiscoveryClient_OnNotifyRefreshClbk;
            // Discovery runs from construction on; callbacks can arrive before the window handle
            // exists.
            m_discoveryClient.Start();
        }

        /// <summary>
        /// Runs on the discovery thread, so all list and dictionary work is deferred to the UI
        /// thread.
        /// </summary>
        private void DiscoveryClient_OnNotifyNewItemClbk(object sender, DiscoveredItemEventArgs discoveredItemEventArgs)
        {
            try
            {
                // BeginInvoke throws if the window handle doesn't exist yet or no longer exists;
                // the catch drops that notification. Errors inside the lambda happen later and are
                // not caught here.
                this.BeginInvoke((EventHandler)((e, x) =>
                {
                    if (discoveredItemEventArgs != null)
                    {
                        IDiscoveredItem item = discoveredItemEventArgs.Item;
                        DiscoveredDevice device = new DiscoveredDevice(item);

                                if(device != null)
                                {
                                    // The dictionary check and insert both run on the UI thread,
                                    // so two notifications for one address can't both pass it.
                                    if(!m_discoveredItemsDic.ContainsKey(device.IPv6Addr))
                                    {
                                        // Queried before the row is added, so the row shows its
                                        // status from the start.
                                        GetDeviceStatusInfo(device);
                                        m_discoveredItemsDic.Add(device.IPv6Addr, device);
                                        objectListViewDevices.AddObject(device);
                                    }
                                }
                   
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queries every known drive in turn, then repaints all rows in one update.
        /// </summary>
        private void DiscoveryClient_OnNotifyRefreshClbk(object sender, EventArgs eventArgs)
        {
            try
            {
                this.BeginInvoke((EventHandler)((e, x) =>
                {
                    foreach (DiscoveredDevice device in m_discoveredItemsDic.Values)
                    {
                        GetDeviceStatusInfo(device);
                    }
                    objectListViewDevices.UpdateObjects(m_discoveredItemsDic.Values);
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Points the shared Modbus client at the drive for one read, then puts the previous
        /// transport and address back. It runs on the UI thread, since both callers reach it
        /// through BeginInvoke. If the port fails to open or the reply holds fewer than two
        /// elements, the drive's status is set to -1 cast to the enum.
        /// </summary>
        private void GetDeviceStatusInfo(DiscoveredDevice discoveredDevice)
        {
            // configure com port manager for TCP mode (IP and port)
            object[] dataReceived;
            // The first element matches the Modbus address set below; the other two are passed as
            // strings.
            object[] drvInfoReq = new object[] { (byte)248, DiscoveredDevice.HMISAdl.ToString(), 1.ToString() };

            short drvInfoRequested = -1;

            // The current port is closed before it is replaced; it is made active again at the end
            // but not reopened here.
            if(ComModule.ComComponent.PortManager != null)
                ComModule.ComComponent.PortManager.ClosePort();

            // Both the transport and the address are saved so the shared client can be left as it
            // was found.
            CommunicationPorts.PortDefinition.ComPort backupTransport = ComModule.ComComponent.PortManager;
            byte backupAddress = ComModule.ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress;

            CommunicationPorts.PortDefinition.ComPort transport = new CommunicationPorts.TCPPort.TCPPortManager();
            CommunicationPorts.TCPPort.TCPPortManager tcpTransport = (CommunicationPorts.TCPPort.TCPPortManager)transport;  
            // The address includes the zone suffix after '%', which link-local IPv6 addresses need
            // to pick an interface.
            tcpTransport.IPAddress = discoveredDevice.IPv6AddrIntID;
            // 502 is the standard Modbus/TCP port.
            tcpTransport.Port = "502"; // fixed for the moment

            // Every request sent through the local client in the meantime uses this address, until
            // it is restored below.
            ComModule.ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress = (byte)248;

            if (transport != null)
            {
                ComModule.ComComponent.ModbusManager.SetComPortAsActive(transport);
                if (transport.OpenPort())
                {
                    dataReceived = ReadParameter.ProcessReadRequest(drvInfoReq);
                    if (dataReceived != null)
                    {
                        if (dataReceived.Length > 1)
                        {
                            // The reply's first element is a hex string, for example "0002" gives
                            // 2. If parsing fails, TryParse sets the value to 0.
                            Int16.TryParse((string)dataReceived[0], System.Globalization.NumberStyles.HexNumber, null, out drvInfoRequested);
                            discoveredDevice.DriveHMIS = (DiscoveredDevice.DriveHMISEnum)drvInfoRequested;
                        }
                    }

                    transport.ClosePort();
                }
            }

            // Written again after the read so that a failed open still stores the value of
            // drvInfoRequested.
            discoveredDevice.DriveHMIS = (DiscoveredDevice.DriveHMISEnum)drvInfoRequested;

            // restore com ports 
            ComModule.ComComponent.ModbusManager.ModbusLocalClient.ModbusAddress = backupAddress;
            // Restored whether or not the read succeeded.
            ComModule.ComComponent.ModbusManager.SetComPortAsActive(backupTransport);
        }

        /// <summary>
        /// Runs for OK, Cancel and double-click alike.
        /// </summary>
        private void DiscoveryForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_discoveryClient != null)
                m_discoveryClient.Stop();
            // Each cached localize connection is closed, then the cache is emptied.
            foreach(KeyValuePair<string,ATVLib.ATVDevice> kvp in m_devicesDictionary)
            {
                kvp.Value.CloseCom();
            }
            m_devicesDictionary.Clear();
            m_discoveryClient = null;
            // Items added to the list are DiscoveredDevice objects; the cast to DiscoveredItem
            // decides whether an address is recorded.
            if(objectListViewDevices.FocusedObject != null)
            {
                DiscoveredItem item = objectListViewDevices.FocusedObject as DiscoveredItem;
                if(item != null)
                {
                    m_selectedIpv6Address = item.IPv6AddrIntID;
                }
            }
        }

        /// <summary>
        /// Handles the Localize button. The first click on a row opens a connection and caches it.
        /// Later clicks reuse it. Each click calls LocalizeProduct and shows the device's Locate
        /// text in the button cell.
        /// </summary>
        private void objectListViewDevices_ButtonClick(object sender, CellClickEventArgs e)
        {
            // SubItems[4] is the IPv6 column, the fifth column added to the list.
            if(!m_devicesDictionary.ContainsKey(e.Item.SubItems[4].Text))
            {
                // Splits the address from its zone, for example "fe80::1%11" gives "fe80::1" and
                // "11"; text without exactly one '%' does nothing.
                string[] strArray = e.Item.SubItems[4].Text.Split('%');
                if (strArray.Length == 2)
                {
                    ATVDevice dvs = new ATVDevice(m_publicCert, m_privateCert);
                    dvs.IPV6Address = strArray[0];
                    dvs.InterfaceID = strArray[1];
                    // Only a return of 0 leads to caching, so a failed open is tried again on the
                    // next click.
                    if (dvs.OpenCom(true) ==0)
                    {
                        dvs.LocalizeProduct(0);
                        m_devicesDictionary[e.Item.SubItems[4].Text] = dvs;
                        // While Locate reads "Turn OFF" the row is drawn orange, otherwise white.
                        if(dvs.Locate.Equals("Turn OFF"))
                        {
                            objectListViewDevices.Items[e.RowIndex].BackColor = Color.Orange;
                        }
                        else
                            objectListViewDevices.Items[e.RowIndex].BackColor = Color.White;
                        objectListViewDevices.Items[e.RowIndex].SubItems[0].Text = dvs.Locate;
                    }
                }
              
            }
            else
            {
                // The cached connection is reused; here only the button cell's color is changed,
                // not the whole row's.
                m_devicesDictionary[e.Item.SubItems[4].Text].LocalizeProduct(0);
                if(m_devicesDictionary[e.Item.SubItems[4].Text].Locate.Equals("Turn OFF"))
                    objectListViewDevices.Items[e.RowIndex].SubItems[0].BackColor = Color.Orange;
                else
                    objectListViewDevices.Items[e.RowIndex].SubItems[0].BackColor = Color.White;
                objectListViewDevices.Items[e.RowIndex].SubItems[0].Text = m_devicesDictionary[e.Item.SubItems[4].Text].Locate;
            }
            objectListViewDevices.Refresh();
        }

        /// <summary>
        /// Accepts the dialog; FormClosing then records the focused row's address.
        /// </summary>
        private void objectListViewDevices_DoubleClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeListView()
        {
            // The status column's image getter returns key names, and this image list resolves
            // them to images through the keys set in InitializeComponent.
            objectListViewDevices.SmallImageList = imageListStatus;
            SetupColumns();
            SetupColumnWithButton();
            // Tall enough for the two-line title and description drawn in the commercial reference
            // column.
            objectListViewDevices.RowHeight = 40;
            objectListViewDevices.EmptyListMsg = "Device Discovering in progress...";
            objectListViewDevices.UseAlternatingBackColors = false;
            objectListViewDevices.UseHotItem = false;
            //The renderer draws the task title and description
            this.olvColumnCommRef.Renderer = CreateColumnRefRenderer();
        }

        private List<DiscoveredDevice> CreateDiscoveredItem()
        {
            List<DiscoveredDevice> devices = new List<DiscoveredDevice>();
            DiscoveredDevice device8  = new DiscoveredDevice("xxxx:xxxx%11", "rrrr", "tutu", "ATV930D22M3", "App1", "V1.2ie02", DiscoveredDevice.DriveHMISEnum.RDY);
            DiscoveredDevice device12 = new DiscoveredDevice("xxxx:xxxx%12", "zzzz", "toto", "ATV630D22M3", "App2", "V1.5ie03", DiscoveredDevice.DriveHMISEnum.FLT);
            devices.Add(device8);
            devices.Add(device12);
            m_discoveredItemsDic.Add(device8.IPv6AddrIntID, device8);
            m_discoveredItemsDic.Add(device12.IPv6AddrIntID, device12);

            return devices;

        }

        /// <summary>
        /// Draws the column's own aspect (CommRef) as a bold title and the SoftwareVersion property
        /// as smaller text below it.
        /// </summary>
        private DescribedTaskRenderer CreateColumnRefRenderer()
        {
            DescribedTaskRenderer renderer = new DescribedTaskRenderer
            {
                DescriptionAspectName = "SoftwareVersion",
                TitleFont = new Font("Tahoma", 11, FontStyle.Bold),
                DescriptionFont = new Font("Tahoma", 9),
                ImageTextSpace = 8,
                TitleDescriptionSpace = 1
            };
            renderer.UseGdiTextRendering = true;
            return renderer;
        }

        /// <summary>
        /// The converter supplies the status text and the image getter its icon, both from the
        /// DriveHMIS aspect.
        /// </summary>
        private void SetupColumns()
        {
            this.olvColumnHMIS.AspectToStringConverter += StatusAspectToStringConverterDelegate;
            this.olvColumnHMIS.ImageGetter += HMISImageGetterDelegate;
        }

        /// <summary>
        /// Returns an image key matching the names given to imageListStatus: FLT gives "Fault", NO
        /// "Disconnected", FWUP "Warning", the states listed below "Ready", and a null model or any
        /// other value "Invalid".
        /// </summary>
        private object HMISImageGetterDelegate(object model)
        {
            DiscoveredDevice device = model as DiscoveredDevice;
            if (device == null)
                return "Invalid";

            if (device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.FLT)
                return "Fault";

            if (device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.CTL ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.NST ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.NLP ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.DCP ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.ACC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.DEC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.FST ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.DCB ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.FLU ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.USA ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.OBR ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.PRA ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.TUN ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.TF ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.TC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.ST ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.SOC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.CTUN ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.FA ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.YES ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.RUN ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.EP ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.FRF || 
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.RDY ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.VCO ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.STO ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.ICC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.SS1 ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.SLS ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.REM ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.LOC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.WAIT||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.LS||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.IDLE ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.URA ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.ASA ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.BSC ||
                    device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.CLI)
                return "Ready";

            if (device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.NO)
                return "Disconnected";

            if (device.DriveHMIS == DiscoveredDevice.DriveHMISEnum.FWUP)
                return "Warning";

            // Any value not named above, including one that doesn't match any enum member, falls
            // through to here.
            return "Invalid";
        }

        /// <summary>
        /// Receives the DriveHMIS aspect value, not the row object, and returns its enum name.
        /// </summary>
        private string StatusAspectToStringConverterDelegate(object model)
        {
            // Enum.GetName returns null for a number with no named member.
            DiscoveredDevice.DriveHMISEnum driveHMIS = (DiscoveredDevice.DriveHMISEnum)model;
            return Enum.GetName(typeof(DiscoveredDevice.DriveHMISEnum), driveHMIS);
        }
        /// <summary>
        /// Repeats the designer's button settings and adds the button size.
        /// </summary>
        private void SetupColumnWithButton()
        {
            this.olvColumnLocalize.IsButton = true;
            this.olvColumnLocalize.ButtonSizing = OLVColumn.ButtonSizingMode.FixedBounds;
            // A 70x30 button fits within the 80-pixel column width and the 40-pixel row height.
            this.olvColumnLocalize.ButtonSize = new Size(70, 30);
            this.olvColumnLocalize.EnableButtonWhenItemIsDisabled = true;
            this.olvColumnLocalize.AspectName = "Localize";
            this.olvColumnLocalize.TextAlign = HorizontalAlignment.Center;
        }

        /// <summary>
        /// Runs whenever a row is drawn, so rows rebuilt by UpdateObjects get their localize state
        /// back from the cache.
        /// </summary>
        private void objectListViewDevices_FormatRow(object sender, FormatRowEventArgs e)
        {
            // Rows with no cached connection show "Turn ON" and keep their current color.
            if (m_devicesDictionary.ContainsKey(e.Item.SubItems[4].Text))
            {
                ATVDevice dvs = m_devicesDictionary[e.Item.SubItems[4].Text];
                if (dvs.Locate.Equals("Turn OFF"))
                    e.Item.BackColor = Color.Orange;
                else
                    e.Item.BackColor = Color.White;
                e.Item.SubItems[0].Text = dvs.Locate;
            }
            else
                e.Item.SubItems[0].Text = "Turn ON";
        }

        /// <summary>
        /// Disposes the designer container, which owns both image lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls: the list fills a panel docked at the top, and a bottom panel holds
        /// a three-column table. OK sits in the left 50% column anchored right and Cancel in the
        /// right 50% column anchored left, so both buttons sit against the 20-pixel middle gap.
        /// Both buttons set DialogResult, which closes the modal form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DiscoveryForm));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.objectListViewDevices = new ObjectListView();
            this.olvColumnLocalize = new OLVColumn();
            this.olvColumnCommRef = new OLVColumn();
            this.olvColumnDevName = new OLVColumn();
            this.olvColumnHMIS = new OLVColumn();
            this.olvColumnIP = new OLVColumn();
            this.panel1 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel2 = new Panel();
            this.imageListDevices = new ImageList(this.components);
            this.imageListStatus = new ImageList(this.components);
            ((ISupportInitialize)(this.objectListViewDevices)).BeginInit();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(323, 11);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Left;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(424, 11);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // objectListViewDevices
            // 
            this.objectListViewDevices.AllColumns.Add(this.olvColumnLocalize);
            this.objectListViewDevices.AllColumns.Add(this.olvColumnCommRef);
            this.objectListViewDevices.AllColumns.Add(this.olvColumnDevName);
            this.objectListViewDevices.AllColumns.Add(this.olvColumnHMIS);
            this.objectListViewDevices.AllColumns.Add(this.olvColumnIP);
            this.objectListViewDevices.BackColor = SystemColors.ControlLightLight;
            this.objectListViewDevices.CellEditUseWholeCell = false;
            this.objectListViewDevices.Columns.AddRange(new ColumnHeader[] {
            this.olvColumnLocalize,
            this.olvColumnCommRef,
            this.olvColumnDevName,
            this.olvColumnHMIS,
            this.olvColumnIP});
            this.objectListViewDevices.Cursor = Cursors.Default;
            this.objectListViewDevices.Dock = DockStyle.Fill;
            this.objectListViewDevices.FullRowSelect = true;
            this.objectListViewDevices.Location = new Point(0, 0);
            this.objectListViewDevices.Name = "objectListViewDevices";
            this.objectListViewDevices.Size = new Size(823, 235);
            this.objectListViewDevices.TabIndex = 2;
            this.objectListViewDevices.UseCompatibleStateImageBehavior = false;
            this.objectListViewDevices.View = View.Details;
            this.objectListViewDevices.ButtonClick += new EventHandler<CellClickEventArgs>(this.objectListViewDevices_ButtonClick);
            this.objectListViewDevices.FormatRow += new EventHandler<FormatRowEventArgs>(this.objectListViewDevices_FormatRow);
            this.objectListViewDevices.DoubleClick += new EventHandler(this.objectListViewDevices_DoubleClick);
            // 
            // olvColumnLocalize
            // 
            this.olvColumnLocalize.AspectName = "Localize";
            this.olvColumnLocalize.AspectToStringFormat = "Localize";
            this.olvColumnLocalize.ButtonSizing = OLVColumn.ButtonSizingMode.FixedBounds;
            this.olvColumnLocalize.EnableButtonWhenItemIsDisabled = true;
            this.olvColumnLocalize.Groupable = false;
            this.olvColumnLocalize.IsButton = true;
            this.olvColumnLocalize.Sortable = false;
            this.olvColumnLocalize.Text = "Localize";
            this.olvColumnLocalize.TextAlign = HorizontalAlignment.Center;
            this.olvColumnLocalize.Width = 80;
            // 
            // olvColumnCommRef
            // 
            this.olvColumnCommRef.AspectName = "CommRef";
            this.olvColumnCommRef.ButtonSizing = OLVColumn.ButtonSizingMode.FixedBounds;
            this.olvColumnCommRef.Groupable = false;
            this.olvColumnCommRef.Text = "Commercial Ref";
            this.olvColumnCommRef.Width = 250;
            // 
            // olvColumnDevName
            // 
            this.olvColumnDevName.AspectName = "DeviceName";
            this.olvColumnDevName.ButtonSizing = OLVColumn.ButtonSizingMode.FixedBounds;
            this.olvColumnDevName.Groupable = false;
            this.olvColumnDevName.Text = "Device Name";
            this.olvColumnDevName.Width = 230;
            // 
            // olvColumnHMIS
            // 
            this.olvColumnHMIS.AspectName = "DriveHMIS";
            this.olvColumnHMIS.ButtonSizing = OLVColumn.ButtonSizingMode.FixedBounds;
            this.olvColumnHMIS.Text = "Status";
            this.olvColumnHMIS.Width = 97;
            // 
            // olvColumnIP
            // 
            this.olvColumnIP.AspectName = "IPv6AddrIntID";
            this.olvColumnIP.Groupable = false;
            this.olvColumnIP.Text = "IPv6";
            this.olvColumnIP.Width = 180;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tableLayoutPanel1);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 230);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(823, 46);
            this.panel1.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonOK, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(823, 46);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.objectListViewDevices);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(823, 235);
            this.panel2.TabIndex = 4;
            // 
            // imageListDevices
            // 
            this.imageListDevices.ColorDepth = ColorDepth.Depth32Bit;
            this.imageListDevices.ImageSize = new Size(32, 32);
            this.imageListDevices.TransparentColor = Color.Transparent;
            // 
            // imageListStatus
            // 
            this.imageListStatus.ImageStream = ((ImageListStreamer)(resources.GetObject("imageListStatus.ImageStream")));
            // The resources hold no image stream: five blank images stand in for the status icons.
            this.imageListStatus.Images.AddRange(new Image[] { new Bitmap(16, 16), new Bitmap(16, 16), new Bitmap(16, 16), new Bitmap(16, 16), new Bitmap(16, 16) });
            this.imageListStatus.TransparentColor = Color.Transparent;
            this.imageListStatus.Images.SetKeyName(0, "Fault");
            this.imageListStatus.Images.SetKeyName(1, "Warning");
            this.imageListStatus.Images.SetKeyName(2, "Ready");
            this.imageListStatus.Images.SetKeyName(3, "Disconnected");
            this.imageListStatus.Images.SetKeyName(4, "Invalid");
            // 
            // DiscoveryForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(823, 276);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "DiscoveryForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Ipv6 Discovery";
            this.FormClosing += new FormClosingEventHandler(this.DiscoveryForm_FormClosing);
            ((ISupportInitialize)(this.objectListViewDevices)).EndInit();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
