// Stand-in for EtiquetteControlSpace.EtiquetteControl, the maker's UI tile (used by 017
// MultiPortControl): a tile for one device with a title, a subtitle, a state shown as the tile's
// colour, and a chooser of the serial port the device is on (the ports of
// System.IO.Ports.SerialPort.GetPortNames()); getPortName() gives the chosen port, or null.
using System.Drawing;
using System.Windows.Forms;

namespace EtiquetteControlSpace
{
    public class EtiquetteControl : UserControl
    {
        public enum EtiquetteState
        {
            NotConnected,
            Connected,
            Error,
            Failed
        }

        private readonly Label titleLabel;
        private readonly Label subTitleLabel;
        private readonly ComboBox portComboBox;
        private EtiquetteState state;

        public EtiquetteControl()
        {
            titleLabel = new Label { Dock = DockStyle.Top, Height = 20, Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            subTitleLabel = new Label { Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleCenter };
            portComboBox = new ComboBox { Dock = DockStyle.Bottom, DropDownStyle = ComboBoxStyle.DropDownList };
            portComboBox.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
            Controls.Add(portComboBox);
            Controls.Add(subTitleLabel);
            Controls.Add(titleLabel);
            Size = new Size(150, 70);
            BorderStyle = BorderStyle.FixedSingle;
            State = EtiquetteState.NotConnected;
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public string SubTitle
        {
            get { return subTitleLabel.Text; }
            set { subTitleLabel.Text = value; }
        }

        public EtiquetteState State
        {
            get { return state; }
            set
            {
                state = value;
                switch (value)
                {
                    case EtiquetteState.Connected: BackColor = Color.PaleGreen; break;
                    case EtiquetteState.Error: BackColor = Color.Orange; break;
                    case EtiquetteState.Failed: BackColor = Color.LightCoral; break;
                    default: BackColor = SystemColors.Control; break;
                }
            }
        }

        public string getPortName()
        {
            return portComboBox.SelectedItem as string;
        }
    }
}
