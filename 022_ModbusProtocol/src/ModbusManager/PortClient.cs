/*
 * Base class for objects that accept frames and raise the frames they receive. Subclasses
 * implement sending and listening mode, and call NotifyOnResponseReady to pass a frame to
 * onDataReceived subscribers; when there is no subscriber, the frame is dropped after a debug
 * message.
 */
using System.Diagnostics;

namespace ModbusProtocol.ModbusManager
{
    public abstract class PortClient
    {

        public delegate void ReceivedObjectHandler(byte[] data);

        public event ReceivedObjectHandler onDataReceived;

        #region Protected members

        protected bool isMdbMaster;
        /// <summary>
        /// Set by setPortID; ModbusRemoteClient copies it into the portId of each message it
        /// builds.
        /// </summary>
        protected byte portID;
        #endregion

        #region Prototype

        public abstract bool TreatCurrentRequest(byte[] request);

        public abstract void SetPortInListeningMode(bool isListening);

        #endregion

        #region Public methods

        public void setPortID(byte _portID)
        {
            portID = _portID;
        }

        #endregion

        #region Private members

        protected void NotifyOnResponseReady(byte[] bufferFrame)
        {
            if (onDataReceived != null)
                onDataReceived(bufferFrame);
            else
            {
                Debug.WriteLine("Port handler is closed...");
            }
        }

        #endregion





    }
}
