// Stand-in for the serial port screen of the maker's port library (CommunicationPorts), used by
// 017 PortsContainer: port name (the system's serial ports, or typed), baud rate, data bits,
// parity and stop bits, and an Open/Close button (see PortHMI). OnLoad shows saved settings
// {name, parity, stop bits, data bits, baud}; null entries leave a field as it is.
using System.Windows.Forms;
using CommunicationPorts.PortDefinition;

namespace CommunicationPorts.SerialPort
{
    public class SerialPortHMI : global::SerialPort.PortDefinition.PortHMI
    {
        private readonly ComboBox portNameBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
        private readonly ComboBox baudBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
        private readonly ComboBox dataBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox parityBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox stopBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private SerialPortManager portManager = new SerialPortManager();

        public SerialPortHMI()
        {
            portNameBox.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
            baudBox.Items.AddRange(new object[] { "4800", "9600", "19200", "38400", "57600", "115200" });
            dataBox.Items.AddRange(new object[] { "7", "8" });
            parityBox.Items.AddRange(new object[] { "Even", "Odd", "None" });
            stopBox.Items.AddRange(new object[] { "One", "OnePointFive", "Two" });
            AddSetting("Port", portNameBox);
            AddSetting("Baud rate", baudBox);
            AddSetting("Data bits", dataBox);
            AddSetting("Parity", parityBox);
            AddSetting("Stop bits", stopBox);
            AddButtons();
        }

        /// <summary>
        /// The port the screen opens; setting it shows the manager's settings.
        /// </summary>
        public SerialPortManager PortManager
        {
            get { return portManager; }
            set
            {
                portManager = value;
                OnLoad(new[] { value.PortName, value.Parity, value.StopBits, value.DataBits, value.BaudRate });
            }
        }

        /// <summary>
        /// Shows {name, parity, stop bits, data bits, baud}.
        /// </summary>
        public void OnLoad(string[] preferences)
        {
            Show(portNameBox, preferences[0]);
            Show(parityBox, preferences[1] == "No parity" ? "None" : preferences[1]);
            Show(stopBox, preferences[2]);
            Show(dataBox, preferences[3]);
            Show(baudBox, preferences[4]);
        }

        protected override ComPort ApplySettings()
        {
            portManager.PortName = portNameBox.Text;
            portManager.BaudRate = baudBox.Text;
            portManager.DataBits = dataBox.Text;
            portManager.Parity = parityBox.Text;
            portManager.StopBits = stopBox.Text;
            return portManager;
        }
    }
}
