/*
 * Shows a live grid of device-to-device status for eleven devices, filled by a low-priority
 * background thread that polls an ApplicationFunctions object. The constructor builds the grid
 * once. Column 0 and row 0 hold header labels, and every other cell gets a PictureBox for a yes/no
 * row or a Label for a text row, all recorded in ctrlTable. Start clears the grid and launches
 * MSMonitoringThreadCallback, which each cycle reads the D2D status and polls one device's MS
 * values, then hands both to UpdateD2DHmi and UpdateMSHmi, which re-enter on the UI thread through
 * BeginInvoke. The cycle time is state shared by both threads: the UI thread copies it from the
 * spinner and the worker sleeps on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DriveTransportServices;
using ModbusServices;
using DriveApplication.DASObjects;
using DriveApplication.Properties;

namespace DriveApplication
{
    #region MSMonitorUserControl
    public partial class MSMonitorUserControl : UserControl
    {
        #region Enumeration for MSMonitorTable indexing
        /// <summary>
        /// Column indices of the grid. Column 0 holds the row header labels, so devices start at 1.
        /// Count is 12, which matches the designer's ColumnCount and sizes the first dimension of
        /// ctrlTable.
        /// </summary>
        enum MSMonitorColumnHeader
        {
            Dev1 = 1,
            Dev2 = 2,
            Dev3 = 3,
            Dev4 = 4,
            Dev5 = 5,
            Dev6 = 6,
            Dev7 = 7,
            Dev8 = 8,
            Dev9 = 9,
            Dev10 = 10,
            Dev11 = 11,
            Count = 12 // Used only to retrive number of items
        };

        /// <summary>
        /// Row indices of the grid, also turned into column-0 header text through Enum.GetName.
        /// Count is 13, which matches the designer's RowCount. Available, Registered, Master,
        /// ConnectedTo, MasterSet, DupID, DupMasterRole and OutRangeID hold PictureBoxes; D2DState,
        /// MSS, MSSR and MSTR hold Labels.
        /// </summary>
        enum MSMonitorRowHeader
        {
            DeviceID = 0,
            Available = 1,
            Registered = 2,
            Master = 3,
            ConnectedTo = 4,
            D2DState = 5,
            MasterSet = 6,
            DupID = 7,
            DupMasterRole = 8,
            OutRangeID = 9,
            MSS = 10,
            MSSR = 11,
            MSTR = 12,
            Count = 13 // Used only to retrive number of items
        };
        #endregion

        #region Class members
        /// <summary>
        /// Sleep time in milliseconds between polling cycles. It is set from the spinner in the
        /// constructor and refreshed on every D2D update on the UI thread, and the worker thread
        /// reads it.
        /// </summary>
        int m_cycleTime = 0;
        /// <summary>
        /// Number of polling cycles run since the control was created, incremented by the worker
        /// and shown in textBoxRqCount. Start does not reset it, and as an unsigned 32-bit value it
        /// wraps to 0 after 4294967295 in the default unchecked context.
        /// </summary>
        UInt32 m_ui32RqCount = 0;
        // MSMonitorThread
        Thread m_msMonitorThread = null;
        // ApplicationFunctions obj
        ApplicationFunctions m_applicationFunctions = null;
        // MSMonitorTable
        Control[,] ctrlTable = new Control[(int)MSMonitorColumnHeader.Count, (int)MSMonitorRowHeader.Count];
        #endregion

        #region Object Properties
        /// <summary>
        /// Write-only. It must be assigned before Start is clicked, because the worker thread calls
        /// into it on every cycle without a null check.
        /// </summary>
        public ApplicationFunctions ApplicationnFuncs { set => m_applicationFunctions = value; }
        #endregion

        #region Initialization and exit
        /// <summary>
        /// Builds the grid once. ctrlTable is indexed [column, row] and mirrors the
        /// TableLayoutPanel cells, so the update methods reach a cell's control by its indices
        /// instead of searching Controls.
        /// </summary>
        public MSMonitorUserControl()
        {
            InitializeComponent();

            // Seeds the cycle time from the designer default of 200 ms before any thread exists.
            m_cycleTime = (int)numericUpDownCycleTime.Value;
            buttonStart.Enabled = true;
            // Only Start is usable until a worker thread is running.
            buttonStop.Enabled = false;

            // Fill the table with available ctrls
            int iCount = (int)MSMonitorColumnHeader.Count;
            int jCount = (int)MSMonitorRowHeader.Count;
            int i = 0;
            int j = 0;

            // Set the headers for DeviceID States
            i = 0;
            // Column 0 gets one label per row name, from DeviceID at row 0 to MSTR at row 12. Cell
            // (0,0) therefore reads DeviceID, and the next loop starts at column 1 so it does not
            // overwrite that cell.
            for (j = 0; j < jCount; j++)
            {
                // Enum.GetName with an integer returns the name of the member with that value, so
                // row j gets its enum name as text.
                string item = Enum.GetName(typeof(MSMonitorRowHeader), j);
                Label ctrlLabel = CreateLabelControl(i, j, item);
                ctrlLabel.Tag = null;
                // add the label to the table (column 0)
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // Set the headers for Dev1 to n
            j = 0;
            // Row 0 gets the labels Dev1 to Dev11 in columns 1 to 11.
            for (i = 1; i < iCount; i++)
            {
                string item = Enum.GetName(typeof(MSMonitorColumnHeader), i);
                Label ctrlLabel = CreateLabelControl(i, j, item);
                ctrlLabel.Tag = null;
                // add the label to the table (row 0)
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // Create the HMI ctrls on the tableLayout
            // Available Devices
            i = 1;
            j = 1;
            // The kind of control in each row matters later. ResetAll and the update methods tell
            // cells apart by casting to PictureBox or Label, so a row changed here must also
            // change in how UpdateD2DHmi and UpdateMSHmi read it.
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlPictureBox = CreatePictureBox(i, j);
                ctrlPictureBox.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlPictureBox, i, j);
                ctrlTable[i, j] = ctrlPictureBox;
            }

            // Registered Devices
            i = 1;
            j = 2;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlLabel = CreatePictureBox(i, j);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // Master device state
            i = 1;
            j = 3;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlLabel = CreatePictureBox(i, j);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // Connected to state
            i = 1;
            j = 4;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlLabel = CreatePictureBox(i, j);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // D2D device state
            i = 1;
            j = 5;
            for (i = 1; i < iCount; i++)
            {
                // The D2DState cells start blank; later only the connected device's column
                // receives text.
                string initText = String.Empty;
                Label ctrlLabel = CreateLabelControl(i, j, initText);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // Master set state
            i = 1;
            j = 6;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlPictureBox = CreatePictureBox(i, j);
                ctrlPictureBox.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlPictureBox, i, j);
                ctrlTable[i, j] = ctrlPictureBox;
            }

            // DupID state
            i = 1;
            j = 7;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlPictureBox = CreatePictureBox(i, j);
                ctrlPictureBox.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlPictureBox, i, j);
                ctrlTable[i, j] = ctrlPictureBox;
            }

            // Dup master role state
            i = 1;
            j = 8;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlPictureBox = CreatePictureBox(i, j);
                ctrlPictureBox.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlPictureBox, i, j);
                ctrlTable[i, j] = ctrlPictureBox;
            }

            // Out range state
            i = 1;
            j = 9;
            for (i = 1; i < iCount; i++)
            {
                PictureBox ctrlPictureBox = CreatePictureBox(i, j);
                ctrlPictureBox.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlPictureBox, i, j);
                ctrlTable[i, j] = ctrlPictureBox;
            }

            // MSS
            i = 1;
            // The MSS, MSSR and MSTR rows are text cells that UpdateMSHmi fills one device column
            // at a time.
            j = 10;
            for (i = 1; i < iCount; i++)
            {
                string initText = String.Empty;
                Label ctrlLabel = CreateLabelControl(i, j, initText);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // MSSR
            i = 1;
            j = 11;
            for (i = 1; i < iCount; i++)
            {
                string initText = String.Empty;
                Label ctrlLabel = CreateLabelControl(i, j, initText);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }

            // MSTR
            i = 1;
            j = 12;
            for (i = 1; i < iCount; i++)
            {
                string initText = String.Empty;
                Label ctrlLabel = CreateLabelControl(i, j, initText);
                ctrlLabel.Tag = null;
                tableLayoutPanelMSMonitor.Controls.Add(ctrlLabel, i, j);
                ctrlTable[i, j] = ctrlLabel;
            }
        }

        /// <summary>
        /// Creates a centred label named after its cell as column-row, so column 3, row 5 gives
        /// "3-5". The caller adds it to the grid.
        /// </summary>
        Label CreateLabelControl(int col, int row, string text)
        {
            Label ctrlLabel = new Label();
            ctrlLabel.Anchor = AnchorStyles.None;
            ctrlLabel.Name = Convert.ToString(col) + "-" + Convert.ToString(row);
            ctrlLabel.Text = text;

            return ctrlLabel;
        }

        /// <summary>
        /// Creates a centred, empty PictureBox named column-row like the labels. Its image is set
        /// later by UpdateD2DHmi.
        /// </summary>
        PictureBox CreatePictureBox(int col, int row)
        {
            PictureBox ctrlPictureBox = new PictureBox();
            ctrlPictureBox.Anchor = AnchorStyles.None;
            ctrlPictureBox.Name = Convert.ToString(col) + "-" + Convert.ToString(row);

            return ctrlPictureBox;
        }

        /// <summary>
        /// Places the decimal point valueDot digits from the right, padding with leading zeros.
        /// </summary>
        private static string InsertDot(string text, int valueDot)
        {
            // The sign is set aside so that padding and the point apply to the digits only. For
            // example, "-5" with valueDot 2 pads "5" to "005", puts the point at index 1 for
            // "0.05", and returns "-0.05". "123" with valueDot 1 gives "12.3".
            bool negative = text.StartsWith("-");
            // Padding to valueDot + 1 characters keeps at least one digit before the point.
            string digits = (negative ? text.Substring(1) : text).PadLeft(valueDot + 1, '0');
            return (negative ? "-" : "") + digits.Insert(digits.Length - valueDot, ".");
        }

        /// <summary>
        /// Blanks every data cell before a new run: it clears images and texts and sets each Tag to
        /// null, so the next update seeds every cell's Tag again. Row 0 and column 0 are skipped,
        /// so the headers stay.
        /// </summary>
        void ResetAll()
        {
            int iCount = (int)MSMonitorColumnHeader.Count;
            int jCount = (int)MSMonitorRowHeader.Count;
            int j = 0;
            int i = 1;

            for (j = 1; j < jCount; j++)
            {
                for (i = 1; i < iCount; i++)
                {
                    Control ctrl = ctrlTable[i, j];
                    ctrl.Tag = null;

                    var ctrlPictureBox = ctrl as PictureBox;
                    var ctrlLabel = ctrl as Label;

                    // Each data cell holds either a PictureBox or a Label, as the constructor
                    // built it.
                    if (ctrlPictureBox != null)
                    {
                        // clear image
                        ctrlPictureBox.Image = null;
                    }

                    else if (ctrlLabel != null)
                    {
                        // clear text
                        ctrlLabel.Text = String.Empty;
                    }
                }

            }
        }
        #endregion

        #region Form events
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // The polling thread posts its updates to this handle: it stops before the handle
            // goes away.
            if (m_msMonitorThread != null)
            {
                // Join waits at most one second for the aborted thread to finish; the reference is
                // dropped either way.
                m_msMonitorThread.Abort();
                m_msMonitorThread.Join(1000);
                m_msMonitorThread = null;
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Aborts the worker without waiting for it and leaves the grid as it was last drawn. Start
        /// becomes available again.
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            if (m_msMonitorThread != null)
            {
                m_msMonitorThread.Abort();
                m_msMonitorThread = null;
            }

            buttonStart.Enabled = true;
            buttonStop.Enabled = false;
        }

        /// <summary>
        /// Any running worker is aborted first, so only one thread polls at a time. The grid is
        /// then cleared before the new thread can post updates to it.
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            if (m_msMonitorThread != null)
            {
                m_msMonitorThread.Abort();
                m_msMonitorThread = null;
            }

            ResetAll();

            buttonStart.Enabled = false;
            buttonStop.Enabled = true;

            // Create and start variable monitoring thread
            m_msMonitorThread = new Thread(MSMonitoringThreadCallback)
            {
                Priority = ThreadPriority.Lowest,
                IsBackground = true
            };

            // As a background thread it does not keep the process alive. Lowest priority gives the
            // poller the least scheduling preference.
            m_msMonitorThread.Start();
        }
        #endregion

        #region Variable Monitoring Thread and GUI handling functions
        // This function is the main thread method
        void MSMonitoringThreadCallback(object obj)
        {
            // Device number polled this cycle. It runs from 1 to 11, matching grid columns Dev1 to
            // Dev11.
            byte deviceID = 1;

            // The loop has no exit condition; it ends only when Stop, Start or handle destruction
            // aborts the thread.
            while (true)
            {
                // Each cycle fetches the overall D2D status and the MS data of one device; the
                // code below handles either one being null.
                D2DStatusObj d2dStatusObj = m_applicationFunctions.D2DStatusObject();
                IList<MSMonitorDataObj> msMonitorDataList = m_applicationFunctions.MSMonitorService(deviceID);

                // The counter rises every cycle even when the status is null; UpdateD2DHmi then
                // shows the count as an error.
                m_ui32RqCount++;
                UpdateD2DHmi(m_ui32RqCount, d2dStatusObj);
                
                // A null list skips the MS update, so that device's MS cells keep their previous
                // values.
                if (msMonitorDataList != null)
                    UpdateMSHmi(deviceID, msMonitorDataList);
                
                // Round-robin over the devices: after 11 the index wraps to 1. With the 200 ms
                // default, each device's MS cells refresh about every 11 × 200 = 2200 ms, plus the
                // time the calls take.
                deviceID++;
                if (deviceID > 11)
                {
                    deviceID = 1;
                }

                // m_cycleTime is written on the UI thread inside UpdateD2DHmi, so a new spinner
                // value takes effect from the first sleep after that update has run.
                Thread.Sleep(m_cycleTime);
            }
        }

        /// <summary>
        /// Matches UpdateD2DHmi's signature so the method can queue itself onto the UI thread.
        /// </summary>
        delegate void UpdateD2DHmiDelegate(UInt32 ui32RqCount, D2DStatusObj d2dStatusObj);
        void UpdateD2DHmi(UInt32 ui32RqCount, D2DStatusObj d2dStatusObj)
        {
            // Called from the worker, the method queues itself to the UI thread with BeginInvoke
            // and returns at once, so the worker does not wait for drawing. The queued call runs
            // on the UI thread and takes the else branch.
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateD2DHmiDelegate(UpdateD2DHmi), new object[] { ui32RqCount, d2dStatusObj });
            }

            else
            {

                // Layout is suspended on the same containers the designer suspends and resumed at
                // the end in the same order, so layout is deferred until all cells have been
                // changed.
                this.groupBoxMSMonitorControl.SuspendLayout();
                this.tableLayoutPanel2.SuspendLayout();
                this.panel1.SuspendLayout();
                this.groupBoxD2DObject.SuspendLayout();
                this.SuspendLayout();

                // Picks up the spinner value, which the designer limits to 50 to 10000 in steps of
                // 10.
                m_cycleTime = (int)numericUpDownCycleTime.Value;
                // update the table
                int iCount = (int)MSMonitorColumnHeader.Count;
                int jCount = (int)MSMonitorRowHeader.Count;
                int i = 0;
                int j = 0;


                // A null status leaves every icon and state text as it was and only writes the
                // error counter in the else branch.
                if (d2dStatusObj != null)
                {
                    // UpdateModbus response counter
                    textBoxRqCount.Text = Convert.ToString(ui32RqCount);

                    i = 1;
                    // The flags are indexed by column number, so m_availableDevices must have
                    // entries up to index 11. Index 0 is not read.
                    j = (int)MSMonitorRowHeader.Available;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // A null Tag, as after ResetAll, is first set to the opposite of the
                            // current flag, so the cell counts as changed and receives its image.
                            if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = !d2dStatusObj.m_availableDevices[i];

                            if (d2dStatusObj.m_availableDevices[i])
                            {
                                // Set OK icon
                                if (ctrlPictureBox.Tag != (object)true)
                                {
                                    ctrlPictureBox.Image = Resources.OK;
                                    ctrlPictureBox.Tag = true;
                                }

                            }

                            else
                            {
                                // Set NOK icon
                                if (ctrlPictureBox.Tag != (object)false)
                                {
                                    ctrlPictureBox.Image = Resources.NOK;
                                    ctrlPictureBox.Tag = false;
                                }
                            }
                        }
                    }

                    i = 1;
                    // Same pattern as the Available row, using m_registeredDevices indexed by
                    // column 1 to 11.
                    j = (int)MSMonitorRowHeader.Registered;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = !d2dStatusObj.m_registeredDevices[i];

                            if (d2dStatusObj.m_registeredDevices[i])
                            {
                                // Set OK icon
                                if (ctrlPictureBox.Tag != (object)true)
                                {
                                    ctrlPictureBox.Image = Resources.OK;
                                    ctrlPictureBox.Tag = true;
                                }

                            }

                            else
                            {
                                // Set NOK icon
                                if (ctrlPictureBox.Tag != (object)false)
                                {
                                    ctrlPictureBox.Image = Resources.NOK;
                                    ctrlPictureBox.Tag = false;
                                }
                            }
                        }
                    }

                    i = 1;
                    // Only the column equal to m_masterID can show OK; every other column shows
                    // NOK. If m_masterID is outside 1 to 11, all columns show NOK.
                    j = (int)MSMonitorRowHeader.Master;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // Show OK on master device and NOK on the rest
                            if (d2dStatusObj.m_masterID == i)
                            { 
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = false;

                                // Set OK icon
                                if (ctrlPictureBox.Tag != (object)true)
                                {
                                    ctrlPictureBox.Image = Resources.OK;
                                    ctrlPictureBox.Tag = true;
                                }

                            }

                            else
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = true;

                                // Set NOK icon
                                if (ctrlPictureBox.Tag != (object)false)
                                {
                                    ctrlPictureBox.Image = Resources.NOK;
                                    ctrlPictureBox.Tag = false;
                                }
                            }
                        }
                    }

                    i = 1;
                    // Same as the Master row, keyed on m_deviceID, the device this application is
                    // connected to.
                    j = (int)MSMonitorRowHeader.ConnectedTo;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // Show OK on connected device and NOK on the rest
                            if (d2dStatusObj.m_deviceID == i)
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = false;

                                // Set OK icon
                                if (ctrlPictureBox.Tag != (object)true)
                                {
                                    ctrlPictureBox.Image = Resources.OK;
                                    ctrlPictureBox.Tag = true;
                                }

                            }

                            else
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = true;

                                // Set NOK icon
                                if (ctrlPictureBox.Tag != (object)false)
                                {
                                    ctrlPictureBox.Image = Resources.NOK;
                                    ctrlPictureBox.Tag = false;
                                }
                            }
                        }
                    }

                    i = 1;
                    // Only the connected device's column gets the state name; every other column
                    // is blanked. Enum.GetName returns null when m_state matches no D2DState
                    // member.
                    j = (int)MSMonitorRowHeader.D2DState;
                    for (; i < iCount; i++)
                    {
                        // Set the State text
                        var ctrlLabel = ctrlTable[i, j] as Label;

                        if (ctrlLabel != null)
                        {
                            // put text only on ID devices
                            if (d2dStatusObj.m_deviceID == i)
                            {
                                string state = Enum.GetName(typeof(D2DState), d2dStatusObj.m_state);
                                ctrlLabel.Text = state;
                            }

                            else
                            {
                                // clean display
                                ctrlLabel.Text = string.Empty;
                            }
                        }
                    }

                    i = 1;
                    // This row and the next three describe only the connected device. Its column
                    // is updated and the other columns keep what they showed, so a device that was
                    // connected earlier keeps its last icons until ResetAll runs at the next
                    // Start.
                    j = (int)MSMonitorRowHeader.MasterSet;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // Update only the connected device
                            if (d2dStatusObj.m_deviceID == i)
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = !d2dStatusObj.m_masterSet;

                                if (d2dStatusObj.m_masterSet)
                                {
                                    // Set OK icon
                                    if (ctrlPictureBox.Tag != (object)true)
                                    {
                                        ctrlPictureBox.Image = Resources.OK;
                                        ctrlPictureBox.Tag = true;
                                    }

                                }

                                else
                                {
                                    // Set NOK icon
                                    if (ctrlPictureBox.Tag != (object)false)
                                    {
                                        ctrlPictureBox.Image = Resources.NOK;
                                        ctrlPictureBox.Tag = false;
                                    }
                                }
                            }
                        }
                    }

                    i = 1;
                    j = (int)MSMonitorRowHeader.DupID;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // Reflects m_dupID for the connected device only, with the same Tag
                            // seeding as the rows above.
                            if (d2dStatusObj.m_deviceID == i)
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = !d2dStatusObj.m_dupID;

                                if (d2dStatusObj.m_dupID)
                                {
                                    // Set OK icon
                                    if (ctrlPictureBox.Tag != (object)true)
                                    {
                                        ctrlPictureBox.Image = Resources.OK;
                                        ctrlPictureBox.Tag = true;
                                    }

                                }

                                else
                                {
                                    // Set NOK icon
                                    if (ctrlPictureBox.Tag != (object)false)
                                    {
                                        ctrlPictureBox.Image = Resources.NOK;
                                        ctrlPictureBox.Tag = false;
                                    }
                                }
                            }
                        }
                    }

                    i = 1;
                    j = (int)MSMonitorRowHeader.DupMasterRole;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // Reflects m_dupMasterRole for the connected device only.
                            if (d2dStatusObj.m_deviceID == i)
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = !d2dStatusObj.m_dupMasterRole;

                                if (d2dStatusObj.m_dupMasterRole)
                                {
                                    // Set OK icon
                                    if (ctrlPictureBox.Tag != (object)true)
                                    {
                                        ctrlPictureBox.Image = Resources.OK;
                                        ctrlPictureBox.Tag = true;
                                    }

                                }

                                else
                                {
                                    // Set NOK icon
                                    if (ctrlPictureBox.Tag != (object)false)
                                    {
                                        ctrlPictureBox.Image = Resources.NOK;
                                        ctrlPictureBox.Tag = false;
                                    }
                                }
                            }
                        }
                    }

                    i = 1;
                    j = (int)MSMonitorRowHeader.OutRangeID;
                    for (; i < iCount; i++)
                    {
                        // update the icon state
                        var ctrlPictureBox = ctrlTable[i, j] as PictureBox;

                        if (ctrlPictureBox != null)
                        {
                            // Reflects m_outRangeID for the connected device only.
                            if (d2dStatusObj.m_deviceID == i)
                            {
                                if (ctrlPictureBox.Tag == null) ctrlPictureBox.Tag = !d2dStatusObj.m_outRangeID;

                                if (d2dStatusObj.m_outRangeID)
                                {
                                    // Set OK icon
                                    if (ctrlPictureBox.Tag != (object)true)
                                    {
                                        ctrlPictureBox.Image = Resources.OK;
                                        ctrlPictureBox.Tag = true;
                                    }

                                }

                                else
                                {
                                    // Set NOK icon
                                    if (ctrlPictureBox.Tag != (object)false)
                                    {
                                        ctrlPictureBox.Image = Resources.NOK;
                                        ctrlPictureBox.Tag = false;
                                    }
                                }
                            }
                        }
                    }
                }

                else
                {
                    // UpdateModbus response counter
                    textBoxRqCount.Text = "Error - " + Convert.ToString(ui32RqCount);
                }

                // Resumes layout in the same order it was suspended, so the deferred layout runs
                // once for all the changes.
                this.groupBoxMSMonitorControl.ResumeLayout(false);
                this.tableLayoutPanel2.ResumeLayout(false);
                this.tableLayoutPanel2.PerformLayout();
                this.panel1.ResumeLayout(false);
                this.panel1.PerformLayout();
                this.groupBoxD2DObject.ResumeLayout(false);
                this.ResumeLayout(false);
            }
        }

        /// <summary>
        /// Matches UpdateMSHmi's signature so the method can queue itself onto the UI thread.
        /// </summary>
        delegate void UpdateMSHmiDelegate(byte deviceID, IList<MSMonitorDataObj> msMonitorDataList);
        void UpdateMSHmi(byte deviceID, IList<MSMonitorDataObj> msMonitorDataList)
        {
            // Same marshalling as UpdateD2DHmi: the worker only queues the call, and the list
            // reference is passed as is to the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateMSHmiDelegate(UpdateMSHmi), new object[] { deviceID, msMonitorDataList });
            }
            else
            {

                this.groupBoxMSMonitorControl.SuspendLayout();
                this.tableLayoutPanel2.SuspendLayout();
                this.panel1.SuspendLayout();
                this.groupBoxD2DObject.SuspendLayout();
                this.SuspendLayout();

                // update the table
                int i = 0;
                int j = 0;

                // Walks every column but changes only the one equal to deviceID; deviceID 4
                // updates column Dev4. The list must hold at least three entries: index 0 for MSS,
                // 1 for MSSR and 2 for MSTR.
                for (i = 1; i < (int)MSMonitorColumnHeader.Count; i++)
                {
                    j = (int)MSMonitorRowHeader.MSS;
                    var ctrlLabelMSS = ctrlTable[i, j] as Label;

                    if (ctrlLabelMSS != null)
                    {
                        if (i == deviceID)
                        {
                            // update MSS
                            MSMonitorDataObj msMonitorDataObj = msMonitorDataList[0];
                            // MSS shows the raw value text, with no point placement or units.
                            ctrlLabelMSS.Text = msMonitorDataObj.m_value;
                        }
                    }

                    j = (int)MSMonitorRowHeader.MSSR;
                    var ctrlLabelMSSR = ctrlTable[i, j] as Label;

                    if (ctrlLabelMSSR != null)
                    {
                        if (i == deviceID)
                        {
                            // update MSSR
                            MSMonitorDataObj msMonitorDataObj = msMonitorDataList[1];
                            // Formatting: m_valueDot is the count of digits right of the decimal
                            // point, counted from the end of the text. For example, "1234" with
                            // m_valueDot 2 shows "12.34". Shorter values get leading zeros, so
                            // "5" with m_valueDot 2 shows "0.05".
                            string text;
                            string valueUnits;

                            // Add minus sign when is a signed value
                            if (msMonitorDataObj.m_signed)
                            {
                                // A signed value is parsed and printed again, so the text must be
                                // a valid Int32, and "+007" becomes "7". Convert.ToInt32 throws
                                // FormatException or OverflowException for other text.
                                Int32 signedValue = Convert.ToInt32(msMonitorDataObj.m_value);
                                text = Convert.ToString(signedValue);
                            }
                            else
                            {
                                text = msMonitorDataObj.m_value;
                            }

                            // Place dot if there are decimal
                            if (msMonitorDataObj.m_valueDot != 0) valueUnits = InsertDot(text, msMonitorDataObj.m_valueDot);
                            else valueUnits = text;               

                            // Add units
                            ctrlLabelMSSR.Text = valueUnits + " " + msMonitorDataObj.m_unit;
                            // The MSSR cell keeps its data object in Tag, which ResetAll clears.
                            // The MSTR cell stores nothing.
                            ctrlLabelMSSR.Tag = msMonitorDataObj;
                        }
                    }

                    j = (int)MSMonitorRowHeader.MSTR;
                    var ctrlLabelMSTR = ctrlTable[i, j] as Label;

                    if (ctrlLabelMSTR != null)
                    {
                        if (i == deviceID)
                        {
                            // update MSTR
                            MSMonitorDataObj msMonitorDataObj = msMonitorDataList[2];
                            // Same formatting as MSSR: m_valueDot digits from the right take the
                            // point, with leading zeros added to shorter values.
                            string text;
                            string valueUnits;

                            // Add minus sign when is a signed value
                            if (msMonitorDataObj.m_signed)
                            {
                                // Same parsing rule as MSSR: the text must be a valid Int32 when
                                // m_signed is set.
                                Int32 signedValue = Convert.ToInt32(msMonitorDataObj.m_value);
                                text = Convert.ToString(signedValue);
                            }
                            else
                            {
                                text = msMonitorDataObj.m_value;
                            }

                            // Place dot if there are decimal
                            if (msMonitorDataObj.m_valueDot != 0) valueUnits = InsertDot(text, msMonitorDataObj.m_valueDot);
                            else valueUnits = text;

                            // Add units
                            ctrlLabelMSTR.Text = valueUnits + " " + msMonitorDataObj.m_unit;
                        }
                    }

                }

                // Resumes layout in the order it was suspended, matching UpdateD2DHmi.
                this.groupBoxMSMonitorControl.ResumeLayout(false);
                this.tableLayoutPanel2.ResumeLayout(false);
                this.tableLayoutPanel2.PerformLayout();
                this.panel1.ResumeLayout(false);
                this.panel1.PerformLayout();
                this.groupBoxD2DObject.ResumeLayout(false);
                this.ResumeLayout(false);
            }
        }
        #endregion
    }
    #endregion
}
