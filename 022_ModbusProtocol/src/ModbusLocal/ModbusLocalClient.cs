/*
 * Sends a Modbus request through one of two IModbusServer objects and retries when it fails. The
 * constructor takes the server used for nonzero addresses and sets the address to 248.
 * RegisterAlternateServer supplies the server used when ModbusAddress is 0.
 * ExecuteCommunicationMessage writes ModbusAddress into the first request byte, then makes up to
 * three attempts and logs each failure.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using log4net;
using ModbusProtocol.ModbusServices;

namespace ModbusProtocol.ModbusLocal
{
	public class ModbusLocalClient
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Private members

		private readonly IModbusServer _remoteModbusServer;


		private IModbusServer _pollingModbusServer;
		
		
		#endregion

		#region Constructor

        /// <summary>
        /// The constant 248 is in byte range, so the constructor can assign it to the byte property
        /// ModbusAddress without a cast.
        /// </summary>
        public const int default_mdbAdress = 248;

		internal ModbusLocalClient(IModbusServer remoteModbusServer)
		{
			_remoteModbusServer = remoteModbusServer;
			ModbusAddress = default_mdbAdress;
		}

		#endregion

		#region Properties

		public byte ModbusAddress { get; set; }
        public string ModbusBaudRate { get; set; }
        public string ModbusDataBits { get; set; }
        public string ModbusParity { get; set; }
        public string ModbusStopBits { get; set; }

		#endregion

		#region Public methods

		public void RegisterAlternateServer(IModbusServer pollingModbusServer)
		{
            _pollingModbusServer = pollingModbusServer;
		}

		public void ExecuteCommunicationMessage(ref ModbusMessage modbusMessage)
		{
			// Allows three attempts in all; three failures in a row log retry numbers 3, 2 and 1,
			// and then the loop ends with the last result discarded.
			int nbRetry = 3;
			bool success = true;

            // Overwrites byte 0 of the caller's request, so Request must be non-null and non-empty
            // before this call.
            modbusMessage.Request[0] = ModbusAddress;
			do
			{
                // Address 0 goes to the alternate server, which stays null until
                // RegisterAlternateServer has been called.
                if (this.ModbusAddress == 0)
                { success = _pollingModbusServer.ProcessMessage(ref modbusMessage); }
                else
                { success = _remoteModbusServer.ProcessMessage(ref modbusMessage); }

				if (!success)
                    log.Debug("\t\t\t\tRetry nb: " + nbRetry + "\nrequest" + ByteArrayToString(modbusMessage.Request) + "\nresponse" + ByteArrayToString(modbusMessage.Response));
				nbRetry--;
			} while (!success && nbRetry != 0);
		}

        /// <summary>
        /// Gives dash-separated hex pairs, e.g. {0x01, 0xAB} becomes "01-AB"; null gives an empty
        /// string, so the retry log line can be built when Response is missing.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            if (ba != null)
            {
                string hex = BitConverter.ToString(ba);
                return hex;
            }
            else
                return string.Empty;
        }
		#endregion
	}
}
