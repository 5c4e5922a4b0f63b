/*
 * A UserControl that manages a variable number of serial ports through MultiPortManager. Each port
 * is shown as a label in flowLayoutPanel1, and the label at index i always stands for manager
 * device i, because ports are added and removed at the end on both sides together. Connect copies
 * the serial settings into the manager and starts one BackgroundWorker per named port. The shared
 * completion handler updates the labels and a local connected count, then re-enables the controls
 * once no worker is still busy. Status messages from the manager arrive through onNewMsg and are
 * marshalled onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using MultiPort;
using ModbusServices.FMP;

namespace ModbusServices.MultiPort
{
    public partial class MultiPortControl : UserControl
    {
        /// <summary>
        /// The padding spaces are part of the subtitle text that is displayed.
        /// </summary>
        private const string notConnected = "    Not Connected    ";
        private const string connected    = "        Connected    ";
        private const string connecting   = "        Connecting    ";

        /// <summary>
        /// Incremented on each successful connect. Decremented on disconnect only for devices whose
        /// state was neither ConnectError nor NotOpen.
        /// </summary>
        private int connectedDeviceCount;

        /// <summary>
        /// Device index i here matches the label at Controls[i] in flowLayoutPanel1.
        /// </summary>
        private MultiPortManager manager;

        /// <summary>
        /// One slot per device. A slot stays null for a port that had no name at connect time.
        /// </summary>
        private BackgroundWorker[] threadArray;

        #region Constructor
        public MultiPortControl()
        {
            // Must run first, since addPort adds a label to flowLayoutPanel1, which is created
            // here.
            InitializeComponent();
            connectedDeviceCount = 0;

            manager = new MultiPortManager();

            manager.onNewMsg += new MultiPortManager.MsgHandler(updatePortState);
            // numericUpDown1 starts at 1, so one port is added here to make the manager's count
            // match the spinner.
            addPort();
            SetDefaults();
        }
        #endregion

        #region EventHandlers
        private void updatePortState(int deviceId, string msg, portState state)
        {
            // BeginInvoke runs the update on the UI thread, since the manager may raise the event
            // from another thread. A deviceId beyond the labels present is ignored.
            this.flowLayoutPanel1.BeginInvoke(new EventHandler(delegate(object x, EventArgs e)
            {
                if (deviceId < this.flowLayoutPanel1.Controls.Count)
                {
                    // Only DownloadingError shows as Error; every other state shows as Connected.
                    if (state == portState.DownloadingError) ((EtiquetteControlSpace.EtiquetteControl)this.flowLayoutPanel1.Controls[deviceId]).State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.Error;
                    else ((EtiquetteControlSpace.EtiquetteControl)this.flowLayoutPanel1.Controls[deviceId]).State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.Connected;
                    ((EtiquetteControlSpace.EtiquetteControl)this.flowLayoutPanel1.Controls[deviceId]).SubTitle = msg;
                }
            }));
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            // Adds or removes exactly one port per change. The spinner's text is read-only and it
            // steps by one, so each event differs by one from PortCount.
            if (manager.PortCount < numericUpDown1.Value)
                addPort();
            else
                deletePort();
        }
        #endregion

        private void addPort()
        {
            EtiquetteControlSpace.EtiquetteControl control = new EtiquetteControlSpace.EtiquetteControl();

            if (manager.addPort())
            {
                // Titles are zero-based: after the first port is added, PortCount is 1 and the
                // title is "Keypad0".
                control.Title = "Keypad" + (manager.PortCount - 1);
                control.SubTitle = notConnected;

                control.State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.NotConnected;
                // The label is added only when the manager accepted the port, which keeps label
                // and device indexes in step.
                flowLayoutPanel1.Controls.Add(control);
            }
        }

        private void deletePort()
        {
            // The && short-circuits: if disconnecting fails, deletePort is not tried and the label
            // stays.
            if (manager.disconnectdevice(manager.PortCount - 1) && manager.deletePort())
            {
                flowLayoutPanel1.Controls.RemoveAt(flowLayoutPanel1.Controls.Count - 1);
            }
        }

        private void connect_button_Click(object sender, EventArgs e)
        {
            manager.parity = cboParity.Text;
            manager.stopBits = cboStop.Text;
            manager.dataBits = cboData.Text;
            manager.baudRate = cboBaud.Text;

            optionsGroupBox.Enabled = false;
            connect_button.Enabled = false;
            numericUpDown1.Enabled = false;
            // Sized to the device count so the completion handler can scan every worker.
            threadArray = new BackgroundWorker[manager.deviceStates.Count];
            List<int> unnamedPorts = new List<int>();
            for (int i = 0; i < manager.deviceStates.Count; i++)
            {
                ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[i]).SubTitle = connecting;
                String name = ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[i]).getPortName();

                // With no port name, the port is reported as a failed connect through the same
                // completion handler, run synchronously with a null sender once all workers
                // have been started.
                if (name == null)
                {
                    unnamedPorts.Add(i);
                    continue;
                }

                manager.setPortName(i, name);
                flowLayoutPanel1.Controls[i].Refresh();



                threadArray[i] = new BackgroundWorker();
                threadArray[i].DoWork += new DoWorkEventHandler(BackgroundWorkerDoWork);
                threadArray[i].RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(BackgroundWorkerRunWorkerCompleted);
                // The device index is passed as the worker argument and comes back in the result
                // pair.
                threadArray[i].RunWorkerAsync(i);
            }

            foreach (int index in unnamedPorts)
            {
                KeyValuePair<int, bool> pair = new KeyValuePair<int, bool>(index, false);
                // Builds the same result a failed worker would give: the pair as Result, no error
                // and not cancelled.
                RunWorkerCompletedEventArgs rwca = new RunWorkerCompletedEventArgs(pair, null, false);
                BackgroundWorkerRunWorkerCompleted(null, rwca);
            }
        }
        #region BackGroundWorker
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread; only the manager is touched here, because the labels may only
            // be changed in the completion handler.
            bool result = manager.connectDevice((int)e.Argument);
            KeyValuePair<int, bool> pair = new KeyValuePair<int, bool>((int)e.Argument, result);
            e.Result = pair;
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            KeyValuePair<int, bool> pair = (KeyValuePair<int, bool>)e.Result;
            // pair.Key is the device index, which is also the label index.
            if (pair.Value)
            {
                ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[pair.Key]).State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.Connected;
                ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[pair.Key]).SubTitle = connected;
                // Counted here only; disconnectAllDevices decrements it.
                connectedDeviceCount++;

            }
            else
            {
                ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[pair.Key]).SubTitle = notConnected;
                ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[pair.Key]).State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.Failed;
            }

            bool isBusy = false;

            foreach (BackgroundWorker worker in threadArray)
                if (worker != null && worker.IsBusy) { isBusy = true; break; }

            // The controls change only after the last worker finishes. For example, with three
            // ports where two connect, the last completion sees a count of 2 and enables
            // Disconnect. With no success, the settings unlock so the user can try again.
            if (connectedDeviceCount > 0 && !isBusy)
            {
                optionsGroupBox.Enabled = false;
                connect_button.Enabled = false;
                numericUpDown1.Enabled = false;
                Disconnect_button.Enabled = true;
            }
            else if (!isBusy)
            {
                optionsGroupBox.Enabled = true;
                connect_button.Enabled = true;
                Disconnect_button.Enabled = false;
                numericUpDown1.Enabled = true;
            }
        }
        #endregion
        private void Disconnect_button_Click(object sender, EventArgs e)
        {
           disconnectAllDevices();
        }

        public void disconnectAllDevices()
        {
            for (byte i = 0; i < manager.deviceStates.Count; i++)
            {
                bool connected = false;
                // The state is read before disconnectdevice is called, so the decrement matches
                // what was counted as connected.
                if ((manager.deviceStates[i] != portState.ConnectError) && (manager.deviceStates[i] != portState.NotOpen))
                    connected = true;
                // A failed disconnect marks the label Error and keeps the count, so Disconnect
                // stays enabled while such devices remain.
                if (manager.disconnectdevice(i))
                {
                    if (connected) connectedDeviceCount--;
                    ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[i]).State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.NotConnected;
                    ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[i]).SubTitle = notConnected;
                }
                else
                {
                    ((EtiquetteControlSpace.EtiquetteControl)flowLayoutPanel1.Controls[i]).State = EtiquetteControlSpace.EtiquetteControl.EtiquetteState.Error;
                }

            }

            // The settings unlock only once every counted device has been disconnected.
            if (connectedDeviceCount <= 0)
            {
                optionsGroupBox.Enabled = true;
                connect_button.Enabled = true;
                Disconnect_button.Enabled = false;
                numericUpDown1.Enabled = true;
            }
        }

        #region methods
        public void TransfertDataToDevices(List<byte[]> data, List<String> files)
        {
            manager.TransfertDataToDevices(data, files);
        }

        private void SetDefaults()
        {
            // With the designer lists, these indexes select 19200 baud, Even parity, One stop bit
            // and 8 data bits.
            cboBaud.SelectedIndex = 1;
            cboParity.SelectedIndex = 1;
            cboStop.SelectedIndex = 0;
            cboData.SelectedIndex = 1;
        }

        public int getConnectedDeviceCount()
        {
            // Returns the manager's own count, not the connectedDeviceCount field that drives the
            // buttons.
            return manager.ConnectedDeviceCount; 
        }
        #endregion

    }
}
