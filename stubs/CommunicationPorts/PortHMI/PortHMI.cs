// Stand-in for the base of the port screens of the maker's port library (its global namespace
// SerialPort.PortDefinition), used by 017 PortsContainer. A port screen lets a user choose a
// port's settings and open it: Open makes the port the active one (onSetActiveComPort), then opens
// it and reports onPortIsOpen; Close closes it and reports onPortIsClosed. The screens are
// SerialPortHMI and TCPPortHMI.
using System;
using System.Drawing;
using System.Windows.Forms;
using CommunicationPorts.PortDefinition;

namespace SerialPort.PortDefinition
{
    public abstract class PortHMI : UserControl
    {
        public delegate void PortIsOpenHandler(PortHMI portHMI);

        public delegate void PortIsClosedHandler(PortHMI portHMI);

        public delegate void SetActiveComPortHandler(object sender, PortEventArgs e);

        public event PortIsOpenHandler onPortIsOpen;

        public event PortIsClosedHandler onPortIsClosed;

        public event SetActiveComPortHandler onSetActiveComPort;

        private readonly Button openButton;
        private readonly Label stateLabel;
        private bool isOpen;

        protected PortHMI()
        {
            Settings = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Location = new Point(8, 8) };
            openButton = new Button { Text = "Open", Width = 90 };
            openButton.Click += (sender, e) =>
            {
                if (isOpen)
                    OnClose();
                else
                    OpenPort();
            };
            stateLabel = new Label { Text = "Closed", AutoSize = true };
            Controls.Add(Settings);
        }

        /// <summary>
        /// The label/field grid the screens fill; the Open button and the state follow it.
        /// </summary>
        protected TableLayoutPanel Settings { get; private set; }

        /// <summary>
        /// The port the screen opens, with the settings on screen copied into it.
        /// </summary>
        protected abstract ComPort ApplySettings();

        protected void AddSetting(string caption, Control field)
        {
            Settings.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            field.Width = 160;
            Settings.Controls.Add(field);
        }

        protected void AddButtons()
        {
            Settings.Controls.Add(openButton);
            Settings.Controls.Add(stateLabel);
        }

        /// <summary>
        /// Makes the port the active one, then opens it. Returns whether it opened.
        /// </summary>
        public bool OpenPort()
        {
            ComPort port = ApplySettings();
            onSetActiveComPort?.Invoke(this, new PortEventArgs(port));
            isOpen = port.OpenPort();
            stateLabel.Text = isOpen ? "Open" : "Open failed";
            openButton.Text = isOpen ? "Close" : "Open";
            if (isOpen)
                onPortIsOpen?.Invoke(this);
            return isOpen;
        }

        /// <summary>
        /// Closes the port if this screen opened it.
        /// </summary>
        public void OnClose()
        {
            if (!isOpen)
                return;
            ApplySettings().ClosePort();
            isOpen = false;
            stateLabel.Text = "Closed";
            openButton.Text = "Open";
            onPortIsClosed?.Invoke(this);
        }

        protected static void Show(ComboBox field, string value)
        {
            if (value == null)
                return;
            if (field.DropDownStyle == ComboBoxStyle.DropDownList && !field.Items.Contains(value))
                field.Items.Add(value);
            field.Text = value;
        }
    }
}
