/*
 * Defines the contract for a local service selected by request code, and the message struct that
 * servers, services and clients pass by ref.
 */
using ModbusProtocol.ModbusServices;

namespace ModbusProtocol.ModbusServices
{
	public interface IModbusLocalService
	{
		byte GetRequestCode();
		void ExecuteLocalService(ref ModbusMessage modbusMessage);
	}

	public struct ModbusMessage
	{
        public byte[] Request;
        public byte[] Response;
        public byte mbuAdd;
        public byte requestCode;
        public byte portId;
	}
}
