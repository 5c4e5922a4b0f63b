using System;
using System.Collections.Generic;
using System.Text;

using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusServices;

namespace ModbusServices.ZallanexIdentification
{
    /// <summary>
    /// Modbus Read Device Identification (function 43, MEI type 14). The reply is returned as
    /// { MEI type, read device id code, conformity level, more follows, next object id,
    /// List&lt;string[]&gt; of { object id, value } }.
    /// </summary>
    public class ZallanexIdentification : ModbusProtocol.ModbusServices.IModbusLocalService
    {
        #region Attributes
        private const byte REQUEST_CODE = 0x2B;
        private const byte MEI_TYPE = 0x0E;
        private const string REQUEST_ID = "DEVICE_IDENTIFICATION";

        /// <summary>
        /// Static and shared. The last constructed instance decides which client every request goes
        /// through.
        /// </summary>
        private static ModbusLocalClient _modbusLocalClient;
        #endregion

        #region Constructor
        public ZallanexIdentification(ModbusLocalClient modbusLocalClient)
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
            throw new NotSupportedException();
        }
        #endregion

        // Everything directly
        public static Object[] ProcessIdentificationRequest(object[] arguments)
        {
            ModbusMessage modbusMessage = new ModbusMessage();
            modbusMessage.Request = EncodeInNativeFormat(arguments);
            _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);
            return DecodeFromNativeFormat(modbusMessage.Response);
        }

        // Encode Request
        public static byte[] EncodeInNativeFormat(Object[] arguments)
        {
            // arguments[0] is the slave address and arguments[1] the read device id code (1 basic,
            // 2 regular, 3 extended); the objects are asked from object 0 on.
            byte[] requestByte = new byte[] {
                        (byte)arguments[0],     // Slave Address
                        REQUEST_CODE,           // Request
                        MEI_TYPE,               // MEI type
                        (byte)arguments[1],     // Read device id code
                        0x00                    // Object id
                    };
            return requestByte;
        }

        // Decode Response
        public static Object[] DecodeFromNativeFormat(byte[] response)
        {
            // Null for no reply, an exception reply or a reply cut short.
            if (response == null || response.Length < 8 || response[1] != REQUEST_CODE || response[2] != MEI_TYPE)
                return null;

            List<string[]> objects = new List<string[]>();
            int index = 8;
            for (int i = 0; i < response[7]; i++)
            {
                if (index + 2 > response.Length || index + 2 + response[index + 1] > response.Length)
                    return null;
                string value = Encoding.ASCII.GetString(response, index + 2, response[index + 1]);
                objects.Add(new string[] { response[index].ToString(), value });
                index += 2 + response[index + 1];
            }
            return new object[] { response[2], response[3], response[4], response[5], response[6], objects };
        }
    }
}
