/*
 * Answers Modbus requests that arrive from the port by handing them to the local server.
 * TreatCurrentRequest counts each incoming frame. While listening, it builds a ModbusMessage from
 * the frame's first two bytes, runs it through the local server, and raises any non-empty response
 * on onDataReceived, where ComPortManager writes it back to the port. Optional NumericTextBox
 * counters are updated through BeginInvoke.
 */
using System;
using System.Windows.Forms;
using UtilsUC;

using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusServices;

namespace ModbusProtocol.ModbusRemote
{
    public class ModbusRemoteClient : PortClient
    {
        #region Private members

        private readonly IModbusServer _modbusLocalServer;
        private NumericTextBox _inFrameBox;
        private int inFrameCount = 0;
        public bool _isListening;
        private NumericTextBox _outFrameBox;
        private int outFrameCount = 0;

        #endregion

        #region Properties

        public NumericTextBox InFrameBox
        {
            set { _inFrameBox = value; }
        }

        public NumericTextBox OutFrameBox
        {
            set { _outFrameBox = value; }
        }

        public int InFrameCount
        {
            get
            {
                return inFrameCount;
            }
        }

        public int OutFrameCount
        {
            get
            {
                return outFrameCount;
            }
        }

        #endregion

        #region Constructor

        public ModbusRemoteClient(IModbusServer modbusLocalServer)
            : base()
        {
            _modbusLocalServer = modbusLocalServer;
        }

        #endregion

        public override bool TreatCurrentRequest(byte[] request)
        {
            // When not listening, the frame is neither counted nor processed, and false is
            // returned.
            if (_isListening)
            {
                if (_inFrameBox != null)
                {
                    _inFrameBox.BeginInvoke(new EventHandler(delegate(object e, EventArgs args)
                    {
                        // The box text is incremented from its own displayed value, separately
                        // from inFrameCount.
                        _inFrameBox.Text = Convert.ToString(_inFrameBox.UshortValue + 1);
                    }));
                }

                inFrameCount++;
                // Frames shorter than two bytes are counted but not processed, because index 1
                // must hold the function code.
                if (request == null || request.Length < 2)
                {
                    return _isListening;
                }
                // E.g. a request {0x01, 0x03, ...} gives mbuAdd 1 and requestCode 3; portId comes
                // from setPortID.
                ModbusMessage modbusMessage = new ModbusMessage { Request = request, mbuAdd = request[0], requestCode = request[1],portId = portID };

                _modbusLocalServer.ProcessMessage(ref modbusMessage);
                if (modbusMessage.Response != null && modbusMessage.Response.Length > 0)
                {
                    NotifyOnResponseReady(modbusMessage.Response);
                    if (_outFrameBox != null)
                    {
                        // outFrameCount grows only when an out box is attached, while inFrameCount
                        // counts every frame handled while listening.
                        outFrameCount = OutFrameCount + 1;
                        _outFrameBox.BeginInvoke(new EventHandler(delegate(object e, EventArgs args )
                       {
                           _outFrameBox.Text = Convert.ToString(_outFrameBox.UshortValue + 1);
                       }));
                    }
                }
            }
            // Returns the listening state, not whether a service handled the request.
            return _isListening;
        }

        public override void SetPortInListeningMode(bool isListening)
        {
            _isListening = isListening;
        }
    }
}
