// Stand-in for the TCP port screen of the maker's port library (CommunicationPorts), used by 017
// PortsContainer: IP address (IPv4, or IPv6 with "%scope") and TCP port, and an Open/Close button
// (see PortHMI). OnLoad shows saved settings {address, port}; null entries leave a field as it is.
using System.Windows.Forms;
using CommunicationPorts.PortDefinition;

namespace CommunicationPorts.TCPPort
{
    public class TCPPortHMI : global::SerialPort.PortDefinition.PortHMI
    {
        private readonly TextBox addressBox = new TextBox();
        private readonly TextBox portBox = new TextBox();
        private TCPPortManager portManager = new TCPPortManager();

        public TCPPortHMI()
        {
            AddSetting("IP address", addressBox);
            AddSetting("Port", portBox);
            AddButtons();
        }

        /// <summary>
        /// The port the screen opens; setting it shows the manager's settings.
        /// </summary>
        public TCPPortManager PortManager
        {
            get { return portManager; }
            set
            {
                portManager = value;
                OnLoad(new[] { value.IPAddress, value.Port });
            }
        }

        /// <summary>
        /// Shows {address, port}.
        /// </summary>
        public void OnLoad(string[] preferences)
        {
            if (preferences[0] != null)
                addressBox.Text = preferences[0];
            if (preferences[1] != null)
                portBox.Text = preferences[1];
        }

        protected override ComPort ApplySettings()
        {
            portManager.IPAddress = addressBox.Text;
            portManager.Port = portBox.Text;
            return portManager;
        }
    }
}
