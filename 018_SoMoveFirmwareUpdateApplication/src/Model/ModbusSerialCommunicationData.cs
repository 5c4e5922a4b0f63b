/*
 * Serial line settings and Modbus device address for a serial connection.
 */
using static ATV.ATVFirmwareUpdate_Interface;

namespace SoMove.FirmwareUpdateApplication.Model {
	public class ModbusSerialCommunicationData {
		public E_SerialParity SerialParity { get; set; }
		public string Port { get; set; }
		public int BaudRate { get; set; }
		public int DataBits { get; set; }
		public int StopBits { get; set; }
		public byte ModbusAddress { get; set; }
	}
}
