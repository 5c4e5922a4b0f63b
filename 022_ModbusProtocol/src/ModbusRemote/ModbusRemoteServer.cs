/*
 * Sends one request through a PortClient and blocks until a response arrives or 4000 ms pass.
 * ProcessMessage subscribes NotifyOnResponse, writes the request, switches the port client to
 * listening and waits on a ManualResetEvent; NotifyOnResponse stores the frame and sets that
 * event. The lock on this instance allows one outstanding request at a time. The finally block
 * unsubscribes, leaves listening mode and resets the event, so the next call starts clean.
 * Optional counters track sent, received and timed-out frames.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusServices;
using UtilsUC;

namespace ModbusProtocol.ModbusRemote
{
    public class ModbusRemoteServer : IModbusServer
    {

        #region Private variables

        private readonly PortClient comPortManager;
        private NumericTextBox _inFrameBox;
        private NumericTextBox _outFrameBox;
        private NumericTextBox _timeoutFrameBox;
        private byte[] currentRsponse;

        #endregion

        #region Public variables

        const int responseTimeout = 4000;

        /// <summary>
        /// Wait limit in milliseconds, passed to WaitOne.
        /// </summary>
        private const int TIME_OUT = 4000;

        /// <summary>
        /// Starts unsignalled; NotifyOnResponse sets it, and it is reset at the end of each
        /// ProcessMessage.
        /// </summary>
        public readonly ManualResetEvent responseReceived;

        #endregion

        #region Constructor





        public ModbusRemoteServer(PortClient manager)
        {
            comPortManager = manager;
            responseReceived = new ManualResetEvent(false);
        }

        #endregion

        #region Public properties

        public NumericTextBox InFrameBox
        {
            set { _inFrameBox = value; }
        }

        public NumericTextBox OutFrameBox
        {
            set { _outFrameBox = value; }
        }

        public NumericTextBox TimeoutFrameBox
        {
            set { _timeoutFrameBox = value; }
        }

        #endregion

        #region Public methods

        public bool ProcessMessage(ref ModbusMessage modbusMessage)
        {
            bool waitResponse = false;

            lock (this)
            {
                try
                {
                    // Subscribing before the write means a response that arrives straight after
                    // sending is still captured.
                    comPortManager.onDataReceived += NotifyOnResponse;
                    bool resultPending = comPortManager.TreatCurrentRequest(modbusMessage.Request);
                    // With ComPortManager this stops the remote client from answering incoming
                    // frames while the wait lasts.
                    comPortManager.SetPortInListeningMode(true);
                    if (_outFrameBox != null)
                    {
                        _outFrameBox.BeginInvoke(new EventHandler(delegate(object e, EventArgs args)
                        {
                            _outFrameBox.Text = Convert.ToString(_outFrameBox.UshortValue + 1);
                        }));
                    }
                    // When the write fails, the wait is skipped and the call ends with false.
                    if (resultPending)
                    {
                        waitResponse = responseReceived.WaitOne(TIME_OUT, false);
                    }
                    else
                    {
                        Debug.WriteLine("SendingResult failed");
                    }
                    if (waitResponse)
                    {
                        // Response is replaced only on success; after a timeout the caller's
                        // Response keeps its earlier value.
                        modbusMessage.Response = currentRsponse;

                        if (_inFrameBox != null)
                        {
                            _inFrameBox.BeginInvoke(new EventHandler(delegate(object e, EventArgs args)
                            {
                             _inFrameBox.Text = Convert.ToString(_inFrameBox.UshortValue + 1);
                            }));
                        }
                    }
                    else
                    {
                        if (_timeoutFrameBox != null)
                        {
                            _timeoutFrameBox.BeginInvoke(new EventHandler(delegate(object e, EventArgs args)
                            {
                                _timeoutFrameBox.Text = Convert.ToString(_timeoutFrameBox.UshortValue + 1);
                            }));
                        }
                    }


                }
                catch (Exception e)
                {
                    Debug.WriteLine("Execute request failed : " + e.Message);
                }
                finally
                {
                    // Runs after success, timeout or exception, and restores the remote client's
                    // listening state.
                    comPortManager.onDataReceived -= this.NotifyOnResponse;
                    comPortManager.SetPortInListeningMode(false);
                    // Reset after unsubscribing, so the next request waits for its own response.
                    responseReceived.Reset();
                }

            }
            return waitResponse;
        }


        /// <summary>
        /// Stores the frame before calling Set, so the waiting thread sees it once it wakes.
        /// </summary>
        public void NotifyOnResponse(byte[] response)
        {
            currentRsponse = response;
            responseReceived.Set();
        }
        #endregion
    }
}
