// Stand-in for the Modbus master library used by 016/020: the Modbus TCP master over the
// caller's connected TcpClient (its ReceiveTimeout applies to every reply).
using System.Net.Sockets;
using SchneiderElectric.ModbusStack.IO;
using SchneiderElectric.ModbusStack.Utility;

namespace SchneiderElectric.ModbusStack.Device
{
    public class ModbusIpMaster : ModbusMaster
    {
        private ModbusIpMaster(TcpClient tcpClient, IModbusLogger logger)
            : base(new ModbusIpTransport(tcpClient), logger)
        {
        }

        public static ModbusIpMaster CreateIp(TcpClient tcpClient, IModbusLogger logger)
        {
            return new ModbusIpMaster(tcpClient, logger);
        }
    }
}
