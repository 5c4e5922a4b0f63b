/*
 * Builds keypad requests under request code 0x44, sends them to a Modbus slave through a shared
 * ModbusLocalClient and hands back the reply. ProcessKeypadRequest is the entry point:
 * EncodeInNativeFormat turns the argument array into a header, a sub-request and, for the keyboard
 * table, a block of key tags; the client fills in the response; DecodeFromNativeFormat returns it.
 * The client sits in a static field set by the constructor. A Keypad must therefore exist before
 * the static call, and the most recently built instance decides which client all calls use. The
 * IModbusLocalService entry point ExecuteLocalService only throws.
 */
using System;
using System.Text;
using System.Collections.Generic;


using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusServices;
using UtilsUC;

namespace ModbusServices.Keypad
{
    public class Keypad : ModbusProtocol.ModbusServices.IModbusLocalService
    {
        #region Attributes
        /// <summary>
        /// Written into every request header. DecodeFromNativeFormat also matches it against the
        /// reply's request code.
        /// </summary>
        private const byte REQUEST_CODE = 0x44;

        /// <summary>
        /// The caller passes the sub-code in arguments[1]. The decoder compares it against the same
        /// values written as literals (0x09, 0x0A, 0x0B).
        /// </summary>
        public enum REQUEST_SUBCODE : byte
        {
            INIT = 0x09,
            KEYBOARD_INIT = 0x0A,
            WRITE_KPD_VALUE = 0x0B,
        }
        const string REQUEST_ID = "KEYPAD";
        /// <summary>
        /// Static and shared by all instances; each constructor call replaces it.
        /// </summary>
        private static ModbusLocalClient _modbusLocalClient;
        private Dictionary<String, String> comValues = new Dictionary<String, String>
        {
            {"9600","96"},
            {"19200","192"},
            {"38400","384"},
            {"57600","576"},
            {"115200","1152"},
            {"256000","2560"},
            {"No parity","0"},
            {"Even","1"},
            {"Odd","2"},
            {"One","0"},
            {"OnePointFive","1"},
            {"Two","2"}
        };

        // Keypad Keys
        public enum KEYID : byte
        {
            ESC = 0x01,
            ENT = 0x02,
            F1  = 0x03,
            F2  = 0x04,
            F3  = 0x05,
            F4  = 0x06,
            INFO= 0x07,
            HELP= 0x09,

            AWD = 0x0A,

            AWL = 0x0B,

            AWR = 0x0C,

            AWU = 0x0D,

            /// <summary>
            /// Only STOP, FWR, LR and RUN go into the keyboard table. Their ToString names become
            /// the tag text, so renaming one of these members changes the bytes sent.
            /// </summary>
            STOP = 0x81,

            FWR  = 0x82,

            LR   = 0x83,

            RUN  = 0x84
        }

        // CONNECTION MODE

        public enum CONNECTIONMODE : byte
        {
            MONOPOINT = 0x00,
            MULTIPOINT = 0x02
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets the static client for every Keypad, not just this instance.
        /// </summary>
        public Keypad(ModbusLocalClient modbusLocalClient)
        {
            _modbusLocalClient = modbusLocalClient;
        }
        #endregion
        #region IModbusService methods
        public byte GetRequestCode()
        {
            return REQUEST_CODE;
        }

        /// <summary>
        /// Throws NotSupportedException; keypad traffic goes through the static
        /// ProcessKeypadRequest instead.
        /// </summary>
        public void ExecuteLocalService(ref ModbusMessage modbusMessage)
        {
            throw new System.NotSupportedException();
        }
        #endregion


        /// <summary>
        /// Expects arguments[0] to be the slave address, arguments[1] the sub-code and, for
        /// WRITE_KPD_VALUE only, arguments[2] the command keys. Each must be a boxed byte: the
        /// casts unbox, and a boxed int would throw InvalidCastException.
        /// </summary>
        public static object[] ProcessKeypadRequest(object[] arguments)
        {
            ModbusMessage modbusMessage = new ModbusMessage();
            modbusMessage.Request = EncodeInNativeFormat(arguments);
            _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);
            return DecodeFromNativeFormat(modbusMessage.Response);
        }

        /// <summary>
        /// Encapsulate keypad command
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private static byte[] EncodeInNativeFormat(object[] arguments)
        {
            // The MODBUS header is always present
            byte[] header_MODBUS = Structure.SerializeStruct<MdbHeader>(new MdbHeader() { rqCode = REQUEST_CODE, slaveAddress = (byte)arguments[0] });
            byte[] request_MODBUS = null;
            byte[] request_TAG_ID = null;
            // Any value other than the three sub-codes leaves request_MODBUS null, and the encoder
            // then returns null.
            byte subRqCode = (byte)arguments[1];
            // INIT COMMAND
            if (subRqCode == (byte)REQUEST_SUBCODE.INIT)
            {
                // Every INIT field except the sub-code is fixed here; the caller cannot choose
                // them.
                request_MODBUS = Structure.SerializeStruct<InitRequest>(new InitRequest
                {
                    subRqCode = subRqCode,
                    connectionMode = (byte)CONNECTIONMODE.MONOPOINT,
                    numberOfLanguages = 6,
                    //ex. langauge = 0x6A6C = jl
                    //ex. language =  0x676E = gn
                    // ex. language = 0x6573 = es
                    // ex. language = 0x6672 = fr
                    // ex. language = 0x6465 = de
                    // ex. language = 0x6974 = it

                    activeLanguage = 0x6573,
                    initContrast = 32,
                    standby = 0x01
                });
            }

            // GET KEYBOARD TABLE
            else if (subRqCode == (byte)REQUEST_SUBCODE.KEYBOARD_INIT)
            {
                request_MODBUS = Structure.SerializeStruct<KeyboardInitRequest>(new KeyboardInitRequest
                {
                    subRqCode = subRqCode,
                    keysNumber = 4
                });

                // keysNumber above must equal the number of entries in this list.
                List<KEYID> keyIDs = new List<KEYID>() {
                    KEYID.STOP, KEYID.FWR , KEYID.LR, KEYID.RUN
                                    };

                // ADD EVERY TAG ONE AFTER ANOTHER
                request_TAG_ID = new byte[1];
                int actualSize = 0;
                int arrayOffset = 0;
                foreach (KEYID keyID in keyIDs)
                {
                    byte keyIDByte = (byte)keyID;
                    string keyName = keyID.ToString();
                    byte length = (byte)keyName.Length;

                    // Each tag takes 2 + name length bytes. STOP 6, FWR 5, LR 4 and RUN 5 add up
                    // to a 20-byte block.
                    actualSize += (length + 2);
                    System.Array.Resize(ref request_TAG_ID, actualSize);

                    request_TAG_ID[arrayOffset] = keyIDByte;
                    arrayOffset += 1;
                    request_TAG_ID[arrayOffset] = length;
                    arrayOffset += 1;
                    // Enum names are plain ASCII, so the string length taken above equals the
                    // number of bytes copied.
                    System.Buffer.BlockCopy(Encoding.ASCII.GetBytes(keyName), 0, request_TAG_ID, arrayOffset, length);
                    arrayOffset += length;
                }
            }
            // WRITE KEYPAD
            else if (subRqCode == (byte)REQUEST_SUBCODE.WRITE_KPD_VALUE)
            {
                // Only commandKeys comes from the caller; the wheel and control bytes are always
                // zero.
                request_MODBUS = Structure.SerializeStruct<WriteKeypadRequest>(new WriteKeypadRequest
                {
                    subRqCode = subRqCode,
                    commandKeys = (byte)arguments[2],
                    wheelValue = 0x00,
                    controlKeys = 0x00
                });
            }

            // BUFFER SIZE
            if (request_MODBUS != null)
            {
                int size_TAG_ID = 0;
                if (request_TAG_ID != null) size_TAG_ID = request_TAG_ID.Length;
                // The message is header, then sub-request, then the optional tag block; for
                // KEYBOARD_INIT the tag block adds 20 bytes.
                int modbusMessageSize = header_MODBUS.Length + request_MODBUS.Length + size_TAG_ID;
                byte[] modbusMessage = new byte[modbusMessageSize];
                int offset = 0;
                System.Buffer.BlockCopy(header_MODBUS, 0, modbusMessage, offset, header_MODBUS.Length);
                offset += header_MODBUS.Length;
                System.Buffer.BlockCopy(request_MODBUS, 0, modbusMessage, offset, request_MODBUS.Length);
                if (request_TAG_ID != null)
                {
                    // The offset moves past the sub-request only when a tag block follows, because
                    // no write comes after it otherwise.
                    offset += request_MODBUS.Length;
                    System.Buffer.BlockCopy(request_TAG_ID, 0, modbusMessage, offset, size_TAG_ID);
                }
                return modbusMessage;
            }
            else return null;
        }
        /// <summary>
        /// Decode keypad commad
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static object[] DecodeFromNativeFormat(byte[] response)
        {
            object[] tabRead = null;
            if (response != null)
            {
                int index = 0;
                // The caller gets the whole response, header included, as one boxed byte per
                // element. The structures parsed below do not change that result.
                tabRead = System.Array.ConvertAll<byte, object>(response, x => x);
                MdbHeader mdbRequest = Structure.DeserializeStruct<MdbHeader>(response, index);
                // Skips two bytes so that the sub-code is read at offset 2, right after the
                // header.
                index += 2;
                switch (mdbRequest.rqCode)
                {
                    case REQUEST_CODE:
                        byte request_subCode = response[index];
                        if (request_subCode == 0x09)
                        {
                            InitPositiveAnswer dError = Structure.DeserializeStruct<InitPositiveAnswer>(response, index);
                        }

                        else if (request_subCode == (byte)0x0A)
                        {
                            KeyboardInitPositiveAnswer dError = Structure.DeserializeStruct<KeyboardInitPositiveAnswer>(response, index);
                        }

                        else if (request_subCode == (byte)0x0B)
                        {
                            WriteKeypadPositiveAnswer dError = Structure.DeserializeStruct<WriteKeypadPositiveAnswer>(response, index);
                        }

                        break;
                    // A reply carrying request code 0xC4 is parsed as a NegativeAnswer from the
                    // same offset.
                    case 0xC4:
                            NegativeAnswer dNegativeError = Structure.DeserializeStruct<NegativeAnswer>(response, index);
                        break;
                }
            }
            // Null when no response arrived.
            return tabRead;
        }
    }
}
