/*
 * Builds a six-byte Modbus write request under code 0x06, sends it through a static
 * ModbusLocalClient and reports whether the reply carried the same function code.
 * ProcessWriteRequest chains encode, send and decode. The client comes from the most recent
 * constructor call, so an instance must exist before the static methods send anything.
 */
using System;

using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusServices;
using log4net;
using System.Reflection;

namespace ModbusServices.ParametersAcc
{
    public class WriteParameter : ModbusProtocol.ModbusServices.IModbusLocalService
    {
        /// <summary>
        /// A single class-wide logger, used only when a reply comes back with another code.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Attributes
        private const byte REQUEST_CODE = 0x06;
        public const string REQUEST_ID = "WRITE_PARAMETER";

        /// <summary>
        /// Static; each new WriteParameter replaces it for all callers.
        /// </summary>
        private static ModbusLocalClient _modbusLocalClient;
        #endregion

        #region Constructor
        public WriteParameter(ModbusLocalClient modbusLocalClient)
        {
            _modbusLocalClient = modbusLocalClient;
        }
        #endregion

        #region IModbusService methods
        public byte GetRequestCode()
        {
            return REQUEST_CODE;
        }

        public void ExecuteLocalService(ref ModbusMessage modbusMessage)
        {
            // Writes go through the static ProcessWriteRequest instead.
            throw new NotSupportedException();
        }
        #endregion

        // Everything directly
        public static Object[] ProcessWriteRequest(object[] arguments)
        {
            ModbusMessage modbusMessage = new ModbusMessage();
            modbusMessage.Request = EncodeInNativeFormat(arguments);
            _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);
            return DecodeFromNativeFormat(modbusMessage.Response);
        }

        // Encode Request
        public static byte[] EncodeInNativeFormat(Object[] arguments)
        {
            // arguments[2] is the value and arguments[1] the register; each goes out as two bytes,
            // high byte first.
            ushort value = Utilities.ConvertIntoUShort(arguments[2]);
            ushort address = Utilities.ConvertIntoUShort(arguments[1]);
            // Despite its name, this byte is placed first in the frame, the position the inline
            // comment calls Slave Address. It must be a boxed byte to unbox.
            byte functionCode = (byte)arguments[0];

            byte[] requestByte = new byte[] { 
                        functionCode,                               // Slave Address
                        REQUEST_CODE,                            // Request
                        Utilities.GetMostSignificantByte(address),// Address MSB
                        Utilities.GetLeastSignificantByte(address),// Address LSB
                        Utilities.GetMostSignificantByte(value), // Value MSB
                        Utilities.GetLeastSignificantByte(value) // Value LSB
                    };
            return requestByte;
        }

        // Decode Response
        public static Object[] DecodeFromNativeFormat(byte[] response)
        {
            // Null when the response is missing or has fewer than two bytes.
            Object[] parameter1 = null;
            if ((response != null) && (response.Length > 1))
            {
                byte responseCode = response[1];
                if (responseCode == REQUEST_CODE)
                {
                    // Only the function code byte is compared; the echoed register and value are
                    // not checked.
                    parameter1 = new object[] { true };
                }
                else
                {
                    parameter1 = new object[] { false };
                    // BitConverter.ToString writes the whole response as hyphen-separated hex
                    // pairs, for example 01-02-03.
                    log.Debug("\t\t\tError - response: " + BitConverter.ToString(response));
                }
            }
            return parameter1;
        }
    }
}
