/*
 * Carries the newly active ComPort to handlers of ModbusManager's active-port event; the port is
 * set at construction and can be replaced through the property.
 */
using System;
using CommunicationPorts.PortDefinition;

namespace ModbusProtocol.ModbusManager
{
    public class ComPortEventArgs : EventArgs
    {
        private ComPort m_communicationPort;

        public ComPort CommunicationPort
        {
            get { return m_communicationPort; }
            set { m_communicationPort = value; }
        }

        public ComPortEventArgs(ComPort communicationPort)
        {
            m_communicationPort = communicationPort;
        }
    }
}
