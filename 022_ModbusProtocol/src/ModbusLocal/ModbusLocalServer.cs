/*
 * Dispatches a Modbus message to a local service chosen by the message's request code, and
 * declares the IModbusServer contract that the servers share. Services are registered under the
 * code each one reports, and ProcessMessage returns false when no service matches.
 */
using System.Collections.Generic;
using ModbusProtocol.ModbusServices;


namespace ModbusProtocol.ModbusLocal
{
	public class ModbusLocalServer : IModbusServer
	{
		#region Private members

		/// <summary>
		/// Keyed by the request code each service returns from GetRequestCode, so each code has one
		/// service.
		/// </summary>
		private readonly Dictionary<byte, IModbusLocalService> modbusServiceDico;

		#endregion

		#region Constructor

		public ModbusLocalServer()
		{
			modbusServiceDico = new Dictionary<byte, IModbusLocalService>();
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Treat the current request, find the request code in the modbus message !
		/// </summary>
		public bool ProcessMessage(ref ModbusMessage modbusMessage)
		{
			IModbusLocalService modbusLocalService=null;
			if (modbusServiceDico.ContainsKey(modbusMessage.requestCode))
			{
				modbusLocalService = modbusServiceDico[modbusMessage.requestCode];
			}

            // True only means a service was found and run; the service itself fills in Response.
            if (modbusLocalService != null)
                modbusLocalService.ExecuteLocalService(ref modbusMessage);
            else
                return false;

			return true;
		}

		public void RegisterNewLocalService(IModbusLocalService localService)
		{
			byte nodeAddress = localService.GetRequestCode();
			// A later service that reports a code already registered is ignored, so the first
			// registration for a code stays in place.
			if (!modbusServiceDico.ContainsKey(nodeAddress))
			{
				modbusServiceDico.Add(nodeAddress, localService);
			}
		}

		#endregion
	}
}

namespace ModbusProtocol
{
	public interface IModbusServer
	{
		bool ProcessMessage(ref ModbusMessage modbusMessage);
	}
}
