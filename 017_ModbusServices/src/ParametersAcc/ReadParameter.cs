/*
 * Builds a six-byte Modbus read request under code 0x03, sends it through a static
 * ModbusLocalClient and turns the data bytes of the reply into a hex string. ProcessReadRequest
 * chains EncodeInNativeFormat, the client's ExecuteCommunicationMessage and
 * DecodeFromNativeFormat. The client comes from the most recent constructor call, so an instance
 * must exist before the static methods send anything.
 */
using System;

using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusServices;

namespace ModbusServices.ParametersAcc
{
    public class ReadParameter : ModbusProtocol.ModbusServices.IModbusLocalService
    {
        #region Attributes
        private const byte REQUEST_CODE = 0x03;
        private const string REQUEST_ID = "READ_PARAMETER";

        /// <summary>
        /// Static; each new ReadParameter replaces it for all callers.
        /// </summary>
        private static ModbusLocalClient _modbusLocalClient;
        #endregion

        #region Constructor
        public ReadParameter(ModbusLocalClient modbusLocalClient)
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
            // Reads go through the static ProcessReadRequest instead.
            throw new NotSupportedException();
        }

        #endregion

        // Encode Request
        public static byte[] EncodeInNativeFormat(Object[] arguments)
        {
            // arguments[1] gives the starting register and arguments[2] the second 16-bit field;
            // both are split into high and low bytes below.
            ushort register = Utilities.ConvertIntoUShort(arguments[1]);
            ushort value = Utilities.ConvertIntoUShort(arguments[2]);
            
            // arguments[0] must be a boxed byte, since this cast unboxes.
            byte address = (byte)arguments[0];
            // Each 16-bit field is written high byte first, giving address, code, register
            // high/low, value high/low.
            byte[] requestByte = new byte[] { 
                                                  address,                                 // Address
                                                  REQUEST_CODE,                            // Request
                                                  Utilities.GetMostSignificantByte(register), // Address MSB
                                                  Utilities.GetLeastSignificantByte(register),// Address LSB
                                                  Utilities.GetMostSignificantByte(value), // Value MSB
                                                  Utilities.GetLeastSignificantByte(value) // Value LSB
                                              };
            return requestByte;
        }

        // Decode Response
        public static Object[] DecodeFromNativeFormat(byte[] response)
        {
            // Result: null when the response is missing or shorter than two bytes; an empty array
            // when the code does not match or the data is cut short; otherwise two elements, of
            // which only [0] is set.
            Object[] parameter1 = null;
            if ((response != null) && (response.Length > 1))
            {
                byte responseCode = response[1];
                if (responseCode == REQUEST_CODE)
                {
                    parameter1 = new object[2];
                    // The byte count sits at offset 2 and the data starts at offset 3.
                    ushort byteCount = (ushort)response[2];
                    byte[] tabByte = new byte[byteCount];
                    int index = 3;
                    // Example: for 01 03 02 0A 0B the count is 2 and the length is 5, so 5 >= 3 +
                    // 2 and bytes 0A 0B are copied.
                    if (response.Length >= index + byteCount)
                    {
                        for (int i = 0; i < byteCount; ++i, ++index)
                        {
                            tabByte[i] = response[index];
                        }
                        // parameter1[1] is never filled and stays null.
                        string value = Utilities.ConvertBytesTabToStringHex(tabByte);
                        parameter1[0] = value;
                    }
                    else
                    {
                        // An empty array marks a response too short for its stated byte count.
                        parameter1 = new object[0];
                    }
                }
                else
                {
                    // Any other code in the function-code position, such as an error reply, also
                    // gives an empty array.
                    parameter1 = new object[0];
                }
            }
            return parameter1;
        }
        // Everything directly
        public static Object[] ProcessReadRequest(object[] arguments)
        {
            ModbusMessage modbusMessage = new ModbusMessage();
            modbusMessage.Request = EncodeInNativeFormat(arguments);
            _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);
            return DecodeFromNativeFormat(modbusMessage.Response);
        }
    }
}
