using DALLATRA.Proxy.Interfaces;

namespace DALLATRA.Proxy
{
    /// <summary>
    /// Modbus communication proxy factory.
    /// </summary>
    public static class ModbusCommProxyFactory
    {
        /// <summary>
        /// Get a Modbus Serial communication proxy (RTU / ASCII).
        /// </summary>
        /// <returns>Modbus Serial communication proxy (RTU / ASCII).</returns>
        public static IModbusSerialProxy GetModbusSerialCommProxy(IModbusLoggerProxy modbusLoggerProxy)
        {
            // Each call creates a new, unconnected proxy with its own logger, and proxies share no
            // connection.
            return new ModbusSerialMasterProxy(modbusLoggerProxy);
        }

        /// <summary>
        /// Get a Modbus TCP communication proxy.
        /// </summary>
        /// <returns>Modbus TCP communication proxy.</returns>
        public static IModbusTcpProxy GetModbusTcpCommProxy(IModbusLoggerProxy modbusLoggerProxy)
        {
            return new ModbusIpMasterProxy(modbusLoggerProxy);
        }
    }
}
