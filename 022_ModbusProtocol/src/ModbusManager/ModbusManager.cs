/*
 * Builds and wires the Modbus objects around one ComPortManager. Outgoing requests run from
 * ModbusLocalClient to ModbusRemoteServer to ComPortManager and out to the port. Incoming requests
 * run from the port through ComPortManager and ModbusRemoteClient to ModbusLocalServer and its
 * registered service, and the reply returns to the port through the remote client's event.
 * SetComPortAsActive swaps the physical port and raises onUpdateActiveComPort.
 */
using log4net;
using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusRemote;
using ModbusProtocol.ModbusServices;
using ModbusProtocol.ModbusServices.MessageExecutor;
using ModbusProtocol.ModbusServices.Polling;
using CommunicationPorts.PortDefinition;

namespace ModbusProtocol.ModbusManager
{
    public class ModbusManager
    {
        #region Events

        public delegate void UpdateActiveComPort(object sender, ComPortEventArgs e);

        public event UpdateActiveComPort onUpdateActiveComPort;
        #endregion

        #region Private Members

        private readonly ComPortManager comPortManager;
        private readonly ModbusLocalClient modbusLocalClient;

        private readonly ModbusLocalServer modbusLocalServer;
        private readonly ModbusRemoteClient modbusRemoteClient;
        private readonly ModbusRemoteServer modbusRemoteServer;

        #endregion

        #region Constructors

        public ModbusManager(bool isMdbMaster)
        {
            // The order matters: the remote client must be given to the port manager before
            // SetPortInListeningMode, which calls into that client. Passing false leaves the
            // remote client listening, with its replies hooked to the port.
            comPortManager = new ComPortManager(isMdbMaster);
            modbusRemoteServer = new ModbusRemoteServer(comPortManager);

            modbusLocalServer = new ModbusLocalServer();

            modbusRemoteClient = new ModbusRemoteClient(modbusLocalServer);
            comPortManager.SetPortClient(modbusRemoteClient);


            modbusLocalClient = new ModbusLocalClient(modbusRemoteServer);
            comPortManager.SetPortInListeningMode(false);
        }
        #endregion

        #region Properties
        public ModbusLocalClient ModbusLocalClient
        {
            get { return modbusLocalClient; }
        }
        public ModbusLocalServer ModbusLocalServer
        {
            get { return modbusLocalServer; }
        }

        public ModbusRemoteClient ModbusRemoteClient
        {
            get { return modbusRemoteClient; }
        }
        public ModbusRemoteServer ModbusRemoteServer
        {
            get { return modbusRemoteServer; }
        }
        #endregion

        #region Public methods

        public void SetComPortAsActive(ComPort activePort)
        {
            // The old port is closed before the new one is attached. Passing null still closes the
            // current port, while the CommunicationManager setter ignores null and keeps the old
            // reference.
            if (comPortManager.CommunicationManager != null)
            {
                comPortManager.CommunicationManager.ClosePort();
            }
            comPortManager.CommunicationManager = activePort;

            if (onUpdateActiveComPort != null)
                onUpdateActiveComPort(this, new ComPortEventArgs(activePort));
        }

        /// <summary>
        /// The local client sends through this server when its ModbusAddress is 0.
        /// </summary>
        public void RegisterAlternateMbuServer(IModbusServer alternateServer)
        {
            modbusLocalClient.RegisterAlternateServer(alternateServer);
        }

        #endregion
    }
}
