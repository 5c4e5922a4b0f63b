namespace ModbusServices
{
    partial class ConfigControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ipv6RadioButton = new System.Windows.Forms.RadioButton();
            this.ipv4RadioButton = new System.Windows.Forms.RadioButton();
            this.mdbRadioButton = new System.Windows.Forms.RadioButton();
            this.tabControlMdb = new UtilsUC.HMI.TabControlExt();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.labelCP2102NMode = new System.Windows.Forms.Label();
            this.comboBoxCP2102NMode = new System.Windows.Forms.ComboBox();
            this.mdbAddrSrltextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comPortlabel = new System.Windows.Forms.Label();
            this.comboBoxComPort = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cboData = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cboStop = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.cboParity = new System.Windows.Forms.ComboBox();
            this.cboBaud = new System.Windows.Forms.ComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.ipv4MdbAddrTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.ipLabel = new System.Windows.Forms.Label();
            this.ipv4PortTextBox = new System.Windows.Forms.TextBox();
            this.ipv4AddrTextBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.label10 = new System.Windows.Forms.Label();
            this.ipv6PortTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonDiscover = new System.Windows.Forms.Button();
            this.ipv6AddrTextBox = new System.Windows.Forms.TextBox();
            this.ipv6MdbAddrTextBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonPing = new System.Windows.Forms.Button();
            this.pictureBoxPing = new System.Windows.Forms.PictureBox();
            this.groupBox2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabControlMdb.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPing)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox2.Controls.Add(this.flowLayoutPanel1);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(325, 394);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Connection Settings";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.flowLayoutPanel1.Controls.Add(this.groupBox1);
            this.flowLayoutPanel1.Controls.Add(this.tabControlMdb);
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(319, 375);
            this.flowLayoutPanel1.TabIndex = 21;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ipv6RadioButton);
            this.groupBox1.Controls.Add(this.ipv4RadioButton);
            this.groupBox1.Controls.Add(this.mdbRadioButton);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(232, 51);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Selected Default Connection";
            // 
            // ipv6RadioButton
            // 
            this.ipv6RadioButton.AutoSize = true;
            this.ipv6RadioButton.Location = new System.Drawing.Point(152, 19);
            this.ipv6RadioButton.Name = "ipv6RadioButton";
            this.ipv6RadioButton.Size = new System.Drawing.Size(73, 17);
            this.ipv6RadioButton.TabIndex = 15;
            this.ipv6RadioButton.TabStop = true;
            this.ipv6RadioButton.Text = "TCP/IPv6";
            this.ipv6RadioButton.UseVisualStyleBackColor = true;
            this.ipv6RadioButton.CheckedChanged += new System.EventHandler(this.DiscoRadioButton_CheckedChanged);
            // 
            // ipv4RadioButton
            // 
            this.ipv4RadioButton.AutoSize = true;
            this.ipv4RadioButton.Location = new System.Drawing.Point(69, 19);
            this.ipv4RadioButton.Name = "ipv4RadioButton";
            this.ipv4RadioButton.Size = new System.Drawing.Size(73, 17);
            this.ipv4RadioButton.TabIndex = 14;
            this.ipv4RadioButton.TabStop = true;
            this.ipv4RadioButton.Text = "TCP/IPv4";
            this.ipv4RadioButton.UseVisualStyleBackColor = true;
            this.ipv4RadioButton.CheckedChanged += new System.EventHandler(this.ipRadioButton_CheckedChanged);
            // 
            // mdbRadioButton
            // 
            this.mdbRadioButton.AutoSize = true;
            this.mdbRadioButton.Checked = true;
            this.mdbRadioButton.Location = new System.Drawing.Point(8, 19);
            this.mdbRadioButton.Name = "mdbRadioButton";
            this.mdbRadioButton.Size = new System.Drawing.Size(51, 17);
            this.mdbRadioButton.TabIndex = 13;
            this.mdbRadioButton.TabStop = true;
            this.mdbRadioButton.Text = "Serial";
            this.mdbRadioButton.UseVisualStyleBackColor = true;
            this.mdbRadioButton.CheckedChanged += new System.EventHandler(this.mdbRadioButton_CheckedChanged);
            // 
            // tabControlMdb
            // 
            this.tabControlMdb.BackGroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabControlMdb.Controls.Add(this.tabPage1);
            this.tabControlMdb.Controls.Add(this.tabPage2);
            this.tabControlMdb.Controls.Add(this.tabPage3);
            this.tabControlMdb.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControlMdb.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabControlMdb.Location = new System.Drawing.Point(3, 60);
            this.tabControlMdb.Name = "tabControlMdb";
            this.tabControlMdb.SelectedIndex = 0;
            this.tabControlMdb.Size = new System.Drawing.Size(232, 206);
            this.tabControlMdb.TabIndex = 12;
            this.tabControlMdb.SelectedIndexChanged += new System.EventHandler(this.tabControlMdb_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabPage1.Controls.Add(this.labelCP2102NMode);
            this.tabPage1.Controls.Add(this.comboBoxCP2102NMode);
            this.tabPage1.Controls.Add(this.mdbAddrSrltextBox);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.comPortlabel);
            this.tabPage1.Controls.Add(this.comboBoxComPort);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.cboData);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.cboStop);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.cboParity);
            this.tabPage1.Controls.Add(this.cboBaud);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(224, 180);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Serial";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // labelCP2102NMode
            // 
            this.labelCP2102NMode.AutoSize = true;
            this.labelCP2102NMode.Enabled = false;
            this.labelCP2102NMode.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelCP2102NMode.Location = new System.Drawing.Point(8, 134);
            this.labelCP2102NMode.Name = "labelCP2102NMode";
            this.labelCP2102NMode.Size = new System.Drawing.Size(34, 13);
            this.labelCP2102NMode.TabIndex = 31;
            this.labelCP2102NMode.Text = "Mode";
            // 
            // comboBoxCP2102NMode
            // 
            this.comboBoxCP2102NMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCP2102NMode.Enabled = false;
            this.comboBoxCP2102NMode.FormattingEnabled = true;
            this.comboBoxCP2102NMode.Items.AddRange(new object[] {
            "Unpowered Modbus / UMAS",
            "Powered Modbus / UMAS",
            "Firmware Basic Keypad",
            "Wscope 5V",
            "Wscope 3.3V",
            "Firmware Advanced Keypad"});
            this.comboBoxCP2102NMode.Location = new System.Drawing.Point(8, 150);
            this.comboBoxCP2102NMode.Name = "comboBoxCP2102NMode";
            this.comboBoxCP2102NMode.Size = new System.Drawing.Size(206, 21);
            this.comboBoxCP2102NMode.TabIndex = 30;
            this.comboBoxCP2102NMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxCP2102NMode_SelectedIndexChanged);
            // 
            // mdbAddrSrltextBox
            // 
            this.mdbAddrSrltextBox.Location = new System.Drawing.Point(164, 30);
            this.mdbAddrSrltextBox.Name = "mdbAddrSrltextBox";
            this.mdbAddrSrltextBox.Size = new System.Drawing.Size(50, 20);
            this.mdbAddrSrltextBox.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(161, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 28;
            this.label2.Text = "Mdb Addr";
            // 
            // comPortlabel
            // 
            this.comPortlabel.AutoSize = true;
            this.comPortlabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.comPortlabel.Location = new System.Drawing.Point(8, 14);
            this.comPortlabel.Name = "comPortlabel";
            this.comPortlabel.Size = new System.Drawing.Size(49, 13);
            this.comPortlabel.TabIndex = 1;
            this.comPortlabel.Text = "Com port";
            // 
            // comboBoxComPort
            // 
            this.comboBoxComPort.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.comboBoxComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxComPort.FormattingEnabled = true;
            this.comboBoxComPort.Location = new System.Drawing.Point(8, 30);
            this.comboBoxComPort.Name = "comboBoxComPort";
            this.comboBoxComPort.Size = new System.Drawing.Size(95, 21);
            this.comboBoxComPort.TabIndex = 0;
            this.comboBoxComPort.SelectedIndexChanged += new System.EventHandler(this.comboBoxComPort_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label5.Location = new System.Drawing.Point(119, 94);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "Data Bits";
            // 
            // cboData
            // 
            this.cboData.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.cboData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboData.FormattingEnabled = true;
            this.cboData.Items.AddRange(new object[] {
            "7",
            "8",
            "9"});
            this.cboData.Location = new System.Drawing.Point(119, 110);
            this.cboData.Name = "cboData";
            this.cboData.Size = new System.Drawing.Size(95, 21);
            this.cboData.TabIndex = 23;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Location = new System.Drawing.Point(8, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(49, 13);
            this.label4.TabIndex = 26;
            this.label4.Text = "Stop Bits";
            // 
            // cboStop
            // 
            this.cboStop.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.cboStop.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStop.FormattingEnabled = true;
            this.cboStop.Items.AddRange(new object[] {
            "One",
            "OnePointFive",
            "Two"});
            this.cboStop.Location = new System.Drawing.Point(8, 110);
            this.cboStop.Name = "cboStop";
            this.cboStop.Size = new System.Drawing.Size(95, 21);
            this.cboStop.TabIndex = 22;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(119, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 13);
            this.label3.TabIndex = 25;
            this.label3.Text = "Parity";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label7.Location = new System.Drawing.Point(8, 54);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(58, 13);
            this.label7.TabIndex = 24;
            this.label7.Text = "Baud Rate";
            // 
            // cboParity
            // 
            this.cboParity.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.cboParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboParity.FormattingEnabled = true;
            this.cboParity.Items.AddRange(new object[] {
            "No parity",
            "Even",
            "Odd"});
            this.cboParity.Location = new System.Drawing.Point(119, 70);
            this.cboParity.Name = "cboParity";
            this.cboParity.Size = new System.Drawing.Size(95, 21);
            this.cboParity.TabIndex = 21;
            // 
            // cboBaud
            // 
            this.cboBaud.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.cboBaud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBaud.FormattingEnabled = true;
            this.cboBaud.Items.AddRange(new object[] {
            "Auto",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "128000",
            "230400",
            "256000",
            "460800",
            "500000",
            "625000",
            "921600",
            "Custom"});
            this.cboBaud.Location = new System.Drawing.Point(8, 70);
            this.cboBaud.Name = "cboBaud";
            this.cboBaud.Size = new System.Drawing.Size(95, 21);
            this.cboBaud.TabIndex = 20;
            this.cboBaud.SelectionChangeCommitted += new System.EventHandler(this.cboBaud_SelectionChangeCommitted);
            this.cboBaud.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cboBaud_KeyUp);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabPage2.Controls.Add(this.ipv4MdbAddrTextBox);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.ipLabel);
            this.tabPage2.Controls.Add(this.ipv4PortTextBox);
            this.tabPage2.Controls.Add(this.ipv4AddrTextBox);
            this.tabPage2.Controls.Add(this.portLabel);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(224, 180);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "TCP/IPv4";
            // 
            // ipv4MdbAddrTextBox
            // 
            this.ipv4MdbAddrTextBox.Location = new System.Drawing.Point(164, 30);
            this.ipv4MdbAddrTextBox.Name = "ipv4MdbAddrTextBox";
            this.ipv4MdbAddrTextBox.Size = new System.Drawing.Size(50, 20);
            this.ipv4MdbAddrTextBox.TabIndex = 29;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label6.Location = new System.Drawing.Point(161, 14);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 13);
            this.label6.TabIndex = 30;
            this.label6.Text = "Mdb Addr";
            // 
            // ipLabel
            // 
            this.ipLabel.AutoSize = true;
            this.ipLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ipLabel.Location = new System.Drawing.Point(8, 14);
            this.ipLabel.Name = "ipLabel";
            this.ipLabel.Size = new System.Drawing.Size(69, 13);
            this.ipLabel.TabIndex = 3;
            this.ipLabel.Text = "IPv4 adress :";
            // 
            // ipv4PortTextBox
            // 
            this.ipv4PortTextBox.Location = new System.Drawing.Point(8, 70);
            this.ipv4PortTextBox.Name = "ipv4PortTextBox";
            this.ipv4PortTextBox.Size = new System.Drawing.Size(100, 20);
            this.ipv4PortTextBox.TabIndex = 2;
            this.ipv4PortTextBox.Text = "502";
            // 
            // ipv4AddrTextBox
            // 
            this.ipv4AddrTextBox.Location = new System.Drawing.Point(8, 30);
            this.ipv4AddrTextBox.Name = "ipv4AddrTextBox";
            this.ipv4AddrTextBox.Size = new System.Drawing.Size(150, 20);
            this.ipv4AddrTextBox.TabIndex = 1;
            this.ipv4AddrTextBox.Text = "0.0.0.0";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.portLabel.Location = new System.Drawing.Point(8, 54);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(53, 13);
            this.portLabel.TabIndex = 4;
            this.portLabel.Text = "Ipv4Port :";
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabPage3.Controls.Add(this.label10);
            this.tabPage3.Controls.Add(this.ipv6PortTextBox);
            this.tabPage3.Controls.Add(this.label1);
            this.tabPage3.Controls.Add(this.buttonDiscover);
            this.tabPage3.Controls.Add(this.ipv6AddrTextBox);
            this.tabPage3.Controls.Add(this.ipv6MdbAddrTextBox);
            this.tabPage3.Controls.Add(this.label8);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(224, 180);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "TCP/IPv6";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label10.Location = new System.Drawing.Point(8, 14);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(72, 13);
            this.label10.TabIndex = 35;
            this.label10.Text = "Ipv6 Address:";
            // 
            // ipv6PortTextBox
            // 
            this.ipv6PortTextBox.Location = new System.Drawing.Point(8, 70);
            this.ipv6PortTextBox.Name = "ipv6PortTextBox";
            this.ipv6PortTextBox.Size = new System.Drawing.Size(100, 20);
            this.ipv6PortTextBox.TabIndex = 33;
            this.ipv6PortTextBox.Text = "502";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(8, 54);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 34;
            this.label1.Text = "Ipv6Port :";
            // 
            // buttonDiscover
            // 
            this.buttonDiscover.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.buttonDiscover.Location = new System.Drawing.Point(122, 66);
            this.buttonDiscover.Name = "buttonDiscover";
            this.buttonDiscover.Size = new System.Drawing.Size(94, 26);
            this.buttonDiscover.TabIndex = 15;
            this.buttonDiscover.Text = "Discover Device";
            this.buttonDiscover.UseVisualStyleBackColor = true;
            this.buttonDiscover.Click += new System.EventHandler(this.buttonDiscover_Click);
            // 
            // ipv6AddrTextBox
            // 
            this.ipv6AddrTextBox.Location = new System.Drawing.Point(8, 30);
            this.ipv6AddrTextBox.Name = "ipv6AddrTextBox";
            this.ipv6AddrTextBox.Size = new System.Drawing.Size(150, 20);
            this.ipv6AddrTextBox.TabIndex = 32;
            this.ipv6AddrTextBox.Text = "0000:000:000:0000::1%1";
            // 
            // ipv6MdbAddrTextBox
            // 
            this.ipv6MdbAddrTextBox.Location = new System.Drawing.Point(164, 30);
            this.ipv6MdbAddrTextBox.Name = "ipv6MdbAddrTextBox";
            this.ipv6MdbAddrTextBox.Size = new System.Drawing.Size(50, 20);
            this.ipv6MdbAddrTextBox.TabIndex = 29;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label8.Location = new System.Drawing.Point(161, 14);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(53, 13);
            this.label8.TabIndex = 30;
            this.label8.Text = "Mdb Addr";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonPing);
            this.panel1.Controls.Add(this.pictureBoxPing);
            this.panel1.Location = new System.Drawing.Point(2, 271);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(114, 33);
            this.panel1.TabIndex = 21;
            // 
            // buttonPing
            // 
            this.buttonPing.Location = new System.Drawing.Point(3, 3);
            this.buttonPing.Name = "buttonPing";
            this.buttonPing.Size = new System.Drawing.Size(75, 26);
            this.buttonPing.TabIndex = 15;
            this.buttonPing.Text = "Test";
            this.buttonPing.UseVisualStyleBackColor = true;
            this.buttonPing.Click += new System.EventHandler(this.buttonPing_Click);
            // 
            // pictureBoxPing
            // 
            this.pictureBoxPing.Location = new System.Drawing.Point(84, 3);
            this.pictureBoxPing.Name = "pictureBoxPing";
            this.pictureBoxPing.Size = new System.Drawing.Size(26, 26);
            this.pictureBoxPing.TabIndex = 16;
            this.pictureBoxPing.TabStop = false;
            // 
            // ConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.groupBox2);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ConfigControl";
            this.Size = new System.Drawing.Size(325, 394);
            this.Load += new System.EventHandler(this.ConfigControl_Load);
            this.groupBox2.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControlMdb.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPing)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private UtilsUC.HMI.TabControlExt tabControlMdb;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TextBox mdbAddrSrltextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label comPortlabel;
        private System.Windows.Forms.ComboBox comboBoxComPort;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cboData;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cboStop;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cboParity;
        private System.Windows.Forms.ComboBox cboBaud;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox ipv4MdbAddrTextBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label ipLabel;
        private System.Windows.Forms.TextBox ipv4PortTextBox;
        private System.Windows.Forms.TextBox ipv4AddrTextBox;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TextBox ipv6MdbAddrTextBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton ipv6RadioButton;
        private System.Windows.Forms.RadioButton ipv4RadioButton;
        private System.Windows.Forms.RadioButton mdbRadioButton;
        private System.Windows.Forms.PictureBox pictureBoxPing;
        private System.Windows.Forms.Button buttonPing;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox ipv6AddrTextBox;
        private System.Windows.Forms.Button buttonDiscover;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox ipv6PortTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelCP2102NMode;
        private System.Windows.Forms.ComboBox comboBoxCP2102NMode;
    }
}
