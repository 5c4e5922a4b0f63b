/*
 * Adds opening and closing of a serial link to the master operations.
 */
using DALLATRA.Proxy.Interfaces;

namespace DALLATRA.Proxy.Interfaces
{
    public interface IModbusSerialProxy : IModbusMasterProxy
    {
        int Connect(byte slaveAddress, SerialConnectionSetting connectionSetting);
        int Close();
    }
}
