/*
 * Bridges a ComPort to the Modbus layer, acting as master or slave depending on the constructor
 * flag. Bytes from the port go to onDataReceived subscribers in master mode, or to the paired
 * PortClient given by SetPortClient in slave mode. Outgoing frames are written straight to the
 * port. SetPortInListeningMode gives the paired client the opposite listening state and attaches
 * or detaches TreatCurrentResponse, so the responses that client raises are written to the port
 * only while this manager is not listening.
 */
using System.Diagnostics;
using CommunicationPorts.PortDefinition;

namespace ModbusProtocol.ModbusManager
{
    public class ComPortManager : PortClient
    {
        #region Private members

        private ComPort comPort;
        private PortClient modbusRemoteClient;
        #endregion

        #region Constructor

        public ComPortManager(bool _isMdbMaster)
            : base()
        {
            isMdbMaster = _isMdbMaster;
        }

        #endregion

        #region Private methods

        #region Properties

        public ComPort CommunicationManager
        {
            get { return comPort; }
            set
            {
                // A null value is ignored, so the previous port stays attached.
                if (value != null)
                {
                    // The handler is removed from the old port first, so the old port no longer
                    // feeds this manager, and assigning the same port again still leaves a single
                    // subscription.
                    if (comPort != null)
                        comPort.onDataReceived -= this.OnNewDataReceived;
                    comPort = value;
                    comPort.onDataReceived += this.OnNewDataReceived;
                }
            }
        }

        #endregion
        #endregion

        #region Handlers

        private void OnNewDataReceived(byte[] data)
        {
            if (isMdbMaster)
            {
                // response to last request received
                NotifyOnResponseReady(data);
            }
            else
            {
                // In slave mode modbusRemoteClient must already be set through SetPortClient when
                // the first data arrives.
                modbusRemoteClient.TreatCurrentRequest(data);
            }

        }
        #endregion

        #region Public methods

        /// <summary>
        /// TreatCurrentRequest
        /// allow to send data on com port active
        /// </summary>
        /// <param name="frame"> data </param>
        public override bool TreatCurrentRequest(byte[] frame)
        {
            bool isRequestSend = false;
            if (comPort != null)
            {
                // Returns the result of WriteData; when no port is set the result is false.
                isRequestSend = comPort.WriteData(frame);
            }
            else
            {
                Debug.WriteLine("ModbusManager : Post on port failed, port may be closed...");
            }
            return isRequestSend;
        }

        /// <summary>
        /// Uses the same write path as TreatCurrentRequest; it is the handler for responses raised
        /// by the paired client, and the write result is not returned.
        /// </summary>
        private void TreatCurrentResponse(byte[] frame)
        {
            bool isResponseSent = false;
            if (comPort != null)
            {
                isResponseSent = comPort.WriteData(frame);
            }
            else
            {
                Debug.WriteLine("ModbusManager : Post on port failed, port may be closed...");
            }
        }


        /// <summary>
        /// The argument is inverted for the paired client: while this manager listens for a
        /// response, the paired client stops answering requests, and the reverse. SetPortClient
        /// must be called first.
        /// </summary>
        public override void SetPortInListeningMode(bool isListening)
        {
            if (isListening)
            {
                modbusRemoteClient.SetPortInListeningMode(false);
                modbusRemoteClient.onDataReceived -= this.TreatCurrentResponse;
            }
            else
            {
                modbusRemoteClient.SetPortInListeningMode(true);
                modbusRemoteClient.onDataReceived += this.TreatCurrentResponse;
            }
        }

        public void SetPortClient(PortClient modbusPortClient)
        {
            modbusRemoteClient = modbusPortClient;
        }

        #endregion

    }
}
