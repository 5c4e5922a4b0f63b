// Stand-in for the port event arguments of the maker's port library (global namespace
// SerialPort.PortDefinition), used by 017 PortsContainer: the port a screen asks to make active.
using System;
using CommunicationPorts.PortDefinition;

namespace SerialPort.PortDefinition
{
    public class PortEventArgs : EventArgs
    {
        public PortEventArgs(ComPort communicationPort)
        {
            CommunicationPort = communicationPort;
        }

        public ComPort CommunicationPort { get; private set; }
    }
}
