// Stand-in for the Modbus master library used by 016/020: the serial masters (RTU or ASCII) over
// the caller's open SerialPort.
using System.IO.Ports;
using SchneiderElectric.ModbusStack.IO;
using SchneiderElectric.ModbusStack.Utility;

namespace SchneiderElectric.ModbusStack.Device
{
    public class ModbusSerialMaster : ModbusMaster
    {
        private ModbusSerialMaster(ModbusTransport transport, IModbusLogger logger)
            : base(transport, logger)
        {
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort, IModbusLogger logger)
        {
            return new ModbusSerialMaster(new ModbusRtuTransport(serialPort), logger);
        }

        public static ModbusSerialMaster CreateAscii(SerialPort serialPort, IModbusLogger logger)
        {
            return new ModbusSerialMaster(new ModbusAsciiTransport(serialPort), logger);
        }
    }
}
