/*
 * Adds TCP connect and close operations to the Modbus master contract.
 */
namespace DALLATRA.Proxy.Interfaces
{
    public interface IModbusTcpProxy : IModbusMasterProxy
    {
        int Connect(string ip, int port, byte slaveAddress, int timeout);
        int Connect(string ip);
        int Close();
    }
}
