/*
 * A Modbus TCP connection's IP address and TCP mode.
 */
using static ATV.ATVFirmwareUpdate_Interface;

namespace SoMove.FirmwareUpdateApplication.Model {
	public class ModbusTcpCommunicationData {
		public E_TCPMode TcpIpMode { get; set; }

		public string IpAddress { get; set; }
	}
}
