/*
 * Adds and removes a small local Modbus header around raw protocol frames for two services: one
 * that uses request code 34 plus a subcode byte, and one that uses request code 51 with no
 * subcode. The static Process methods send frames outward: they encapsulate the frame, pass it
 * through a ModbusLocalClient held in a static field, and decapsulate the reply. The FMP service
 * also handles incoming messages the other way: it decapsulates them, hands them to an FM local
 * server and encapsulates that server's answer. The static client is assigned in each constructor,
 * so an instance must be built before its Process method is called. The file also declares enums
 * for communication mode and port state, and packed keypad message structures.
 */
using System;
using System.Runtime.InteropServices;
using ModbusProtocol.ModbusLocal;
using ModbusProtocol.ModbusServices;

namespace ModbusServices
{
    namespace FMP
    {
        /// <summary>
        /// Registered under request code 34, it serves incoming messages through
        /// ExecuteLocalService and sends outgoing ones through the static ProcessFMPRequest.
        /// </summary>
        internal class MbuFMPService : IModbusLocalService
        {
            /// <summary>
            /// Byte layout of an encapsulated frame is address at 0, request code at 1, subcode at
            /// 2, and the payload starting at 3.
            /// </summary>
            private const int MODBUS_REQUERST_INDEX_ADD = 0;
            private const int MODBUS_REQUEST_INDEX_REQ_COD = 1;
            private const int MODBUS_REQUEST_INDEX_SUB_FUNC = 2;
            private const int MODBUS_REQUEST_INDEX_SYS_FRAME_DATA = 3;

            /// <summary>
            /// Equals the payload start index, so header plus payload length always equals the
            /// frame length.
            /// </summary>
            private const int MODBUS_REQUEST_HEADER_SIZE = 3;

            private const byte MODBUS_REQUEST_CODE = 34;
            private const byte MODBUS_REQUEST_SUBCODE_STD = 1;

            /// <summary>
            /// Written into byte 0 of every frame this class encapsulates from a non-null payload.
            /// </summary>
            private const byte MODBUS_LOCAL_ADDRESS = 248;

            /// <summary>
            /// Static and shared by all instances, so the most recently constructed service decides
            /// which client ProcessFMPRequest uses.
            /// </summary>
            private static ModbusLocalClient _modbusLocalClient;
            private readonly ModbusFMLocalServer modbusFMLocalServer;

            public MbuFMPService(ModbusLocalClient modbusLocalClient)
            {
                _modbusLocalClient = modbusLocalClient;
                modbusFMLocalServer = new ModbusFMLocalServer();
            }

            public byte GetRequestCode()
            {
                return MODBUS_REQUEST_CODE;
            }

            /// <summary>
            /// The request is stripped of its 3 header bytes and handed to the FM server, and the
            /// FM reply is wrapped again with the standard subcode; the result replaces the
            /// message's Response, which is why the message is passed by ref.
            /// </summary>
            public void ExecuteLocalService(ref ModbusMessage modbusMessage)
            {
                byte[] frameToDecapsulate = Decapsulate(modbusMessage.Request);
                byte[] fm8Response = modbusFMLocalServer.ExecuteFM_CommunicationService(frameToDecapsulate);
                modbusMessage.Response = Encapsulate(MODBUS_REQUEST_SUBCODE_STD, fm8Response);
            }

            /// <summary>
            /// Processes frames from FM8 protocol over ModbusLocal transmission protocol using Local Modbus services.
            /// </summary>
            /// <param name="FMBuffer"> FM8 request frame </param>
            /// <param name="id"> port id </param>
            /// <returns> FM8 response frame decapsulated from the Local FM8 over Modbus response frame </returns>
            public static byte[] ProcessFMPRequest(byte[] FMBuffer, byte id)
            {
                // The port id travels on the message alongside the encapsulated request; the
                // client call fills in Response, which is then stripped back to the bare FM frame.
                ModbusMessage modbusMessage = new ModbusMessage()
                {
                    Request = Encapsulate(MODBUS_REQUEST_SUBCODE_STD, FMBuffer),
                    portId = id
                };

                _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);

                byte[] FMPResponse = Decapsulate(modbusMessage.Response);

                return FMPResponse;
            }

            /// <summary>
            /// Builds a frame of 3 header bytes plus the payload, e.g. subCode 1 and frame {0x0A,
            /// 0x0B} give {248, 34, 1, 0x0A, 0x0B}. A null frame yields a 3-byte array whose header
            /// bytes are left at zero.
            /// </summary>
            public static byte[] Encapsulate(byte subCode, byte[] frame)
            {
                byte[] decapsulatedFrame = new byte[MODBUS_REQUEST_HEADER_SIZE + (frame != null ? frame.Length : 0)];

                if (frame != null)
                {
                    decapsulatedFrame[MODBUS_REQUERST_INDEX_ADD] = MODBUS_LOCAL_ADDRESS;
                    decapsulatedFrame[MODBUS_REQUEST_INDEX_REQ_COD] = MODBUS_REQUEST_CODE;
                    decapsulatedFrame[MODBUS_REQUEST_INDEX_SUB_FUNC] = subCode;

                    frame.CopyTo(decapsulatedFrame, MODBUS_REQUEST_INDEX_SYS_FRAME_DATA);
                }

                return decapsulatedFrame;
            }

            /// <summary>
            /// Returns the bytes after the 3-byte header without checking what the header holds,
            /// e.g. a 5-byte frame gives its last 2 bytes. A null frame, an empty frame, or a frame
            /// of 3 bytes or fewer gives an empty array, never null.
            /// </summary>
            public static byte[] Decapsulate(byte[] frameToDecapsulate)
            {
                byte[] decapsulatedFrame = null;

                if (frameToDecapsulate == null || frameToDecapsulate.Length == 0)
                {
                    return new byte[0];
                }
                else if (frameToDecapsulate.Length > MODBUS_REQUEST_HEADER_SIZE)
                {
                    ushort validFrameSize = (ushort) (frameToDecapsulate.Length - MODBUS_REQUEST_HEADER_SIZE);

                    if (validFrameSize != 0)
                    {
                        decapsulatedFrame = new byte[validFrameSize];

                        for (int destIndex = 0, sourceIndex = MODBUS_REQUEST_INDEX_SYS_FRAME_DATA; destIndex < validFrameSize; destIndex++, sourceIndex++)
                        {
                            decapsulatedFrame[destIndex] = frameToDecapsulate[sourceIndex];
                        }
                    }
                    else
                    {
                        decapsulatedFrame = new byte[0];
                    }
                }
                else
                {
                    decapsulatedFrame = new byte[0];
                }

                return decapsulatedFrame;
            }
        }
    }

    namespace DriveApplications
    {
        public partial class ModbusDriveSvc : IModbusLocalService
        {
            /// <summary>
            /// Byte layout here is address at 0, request code 51 at 1, and the payload starting at
            /// 2, with no subcode byte.
            /// </summary>
            private const int MODBUS_REQUERST_INDEX_ADD = 0;

            private const byte MODBUS_REQUEST_CODE = 51;

            private const int MODBUS_REQUEST_HEADER_SIZE = 2;

            private const int MODBUS_REQUEST_INDEX_REQ_COD = 1;

            private const int MODBUS_REQUEST_INDEX_SYS_FRAME_DATA = 2;

            private const byte MODBUS_LOCAL_ADDRESS = 248;

            private static ModbusLocalClient _modbusLocalClient;

            private ModbusServices.FMP.ModbusFMLocalServer modbusFMLocalServer;

            public ModbusDriveSvc(ModbusLocalClient modbusLocalClient)
            {
                _modbusLocalClient = modbusLocalClient;
                modbusFMLocalServer = new ModbusServices.FMP.ModbusFMLocalServer();
            }

            public byte GetRequestCode()
            {
                return MODBUS_REQUEST_CODE;
            }

            /// <summary>
            /// Processes frames for drive services over ModbusLocal transmission protocol using Local Modbus services.
            /// </summary>
            /// <param name="driveSvcBuffer"> request frame </param>
            /// <returns> response frame decapsulated from the Local drive services over Modbus response frame </returns>
            public static byte[] ProcessDriveSvcRequest(byte[] driveSvcBuffer)
            {
                // No port id is set on this message. A null buffer produces a null Request,
                // because Encapsulate passes null through.
                ModbusMessage modbusMessage = new ModbusMessage()
                {
                    Request = Encapsulate(driveSvcBuffer),
                    Response = null
                };

                _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);

                byte[] resp = Decapsulate(modbusMessage.Response);

                return resp;
            }

            /// <summary>
            /// Unlike the FMP version, this one separates "no frame" from "header only". Null,
            /// empty or 1-byte input returns null, and exactly 2 bytes returns an empty array.
            /// Longer input returns everything from index 2, e.g. {248, 51, 7, 8, 9} gives {7, 8,
            /// 9}.
            /// </summary>
            private static byte[] Decapsulate(byte[] frameToDecapsulate)
            {
                byte[] decapsulatedFrame = null;

                if (frameToDecapsulate == null || frameToDecapsulate.Length == 0)
                {
                    return null;
                }
                else if (frameToDecapsulate.Length < MODBUS_REQUEST_HEADER_SIZE)
                {
                    return null;
                }
                else if (frameToDecapsulate.Length > MODBUS_REQUEST_HEADER_SIZE)
                {

                    ushort validFrameSize = (ushort)(frameToDecapsulate.Length - MODBUS_REQUEST_HEADER_SIZE);

                    if (validFrameSize != 0 && frameToDecapsulate.Length >= (MODBUS_REQUEST_HEADER_SIZE + validFrameSize))
                    {
                        decapsulatedFrame = new byte[validFrameSize];

                        for (int destIndex = 0, sourceIndex = MODBUS_REQUEST_INDEX_SYS_FRAME_DATA; destIndex < validFrameSize; destIndex++, sourceIndex++)
                        {
                            decapsulatedFrame[destIndex] = frameToDecapsulate[sourceIndex];
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    decapsulatedFrame = new byte[0];
                }

                return decapsulatedFrame;
            }

            /// <summary>
            /// Prepends the 2 header bytes, e.g. {0x07} becomes {248, 51, 0x07}. A null frame
            /// returns null rather than a header-only array.
            /// </summary>
            private static byte[] Encapsulate(byte[] frame)
            {
                if (frame != null)
                {
                    byte[] encapsulatedFrame = new byte[MODBUS_REQUEST_HEADER_SIZE + frame.Length];

                    encapsulatedFrame[MODBUS_REQUERST_INDEX_ADD] = MODBUS_LOCAL_ADDRESS;
                    encapsulatedFrame[MODBUS_REQUEST_INDEX_REQ_COD] = MODBUS_REQUEST_CODE;
                    frame.CopyTo(encapsulatedFrame, MODBUS_REQUEST_INDEX_SYS_FRAME_DATA);
                    return encapsulatedFrame;
                }
                else return null;
            }
        }
    }
    /// <summary>
    /// RETRY is the only negative value; the other modes run from 0 to 4.
    /// </summary>
    public enum ComMode
    {
        RETRY = -1,
        NONE = 0,
        SERIAL = 1,
        TCP = 2,
        IPV4 = 3,
        IPV6 = 4
    }

    namespace Keypad
    {
        #region MDB_STRUCTURES

        #region AUXILIARY

        /// <summary>
        /// Sequential layout with Pack = 1 places the fields byte for byte with no padding, so this
        /// 2-byte struct mirrors the address and request-code header bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MdbHeader
        {
            public byte slaveAddress;
            public byte rqCode;
        }

        #endregion AUXILIARY

        #region KEYPAD

        #region INIT

        /// <summary>
        /// With Pack = 1 the struct is 7 bytes: three single bytes, the 2-byte language code at
        /// offset 3, then contrast at offset 5 and standby at offset 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InitRequest
        {
            public byte subRqCode;          //init subtype code ->  0x00
            public byte connectionMode;     //type of connection

            public byte numberOfLanguages;  //number of languages

            public ushort activeLanguage;   //active language code

            public byte initContrast;       //initial contrast (as a % percentage from 0% to 100%) -> value to send [0x13;0x63]
            public byte standby;            //standby mode -> value to send [0x00;0x03]

        }

        /// <summary>
        /// Packed to 8 bytes, with the 2-byte baudrate code at offset 2 and the remaining
        /// single-byte fields following in order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InitPositiveAnswer
        {
            public byte subRqCode;          //init subtype code -> 0x00
            public byte target;             //target subtype
            public ushort baudrate;         //baudrate code
            public byte format;             //data format
            public byte parity;             //parity code
            public byte stopBits;           //stop bits code
            public byte kpdIdFields;        //id fields

        }

        #endregion INIT

        #region KEYBOARD

        /// <summary>
        /// Packed to 2 bytes: the subtype code, then the key count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct KeyboardInitRequest
        {
            public byte subRqCode;  //init subtype code -> 0x02
            public byte keysNumber; //number of keypad's keys 

        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct KeyboardInitPositiveAnswer
        {
            public byte subRqCode; //init subtype code -> 0x02
        }

        #region WRITE_KEYPAD

        /// <summary>
        /// Packed to 5 bytes, so the 16-bit controlKeys bitmask sits at offset 3, after the three
        /// single-byte fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WriteKeypadRequest
        {
            public byte subRqCode;      //write keypad sub request code  -> 0x01
            public byte commandKeys;    //represents a byte which includes the hb1 and hb2 bits that represents the relative possible combinations of keys
            public byte wheelValue;     //wheel value as an hex val ranging between 0x01 and 0x04
            public ushort controlKeys;  //each bit represents the state of the keys represented by them 

        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WriteKeypadPositiveAnswer
        {
            public byte subRqCode;   //write keypad sub request code -> 0x01
        }

        #endregion WRITE_KEYPAD

        #endregion KEYBOARD

        #endregion KEYPAD

        #region AUXILIARY

        /// <summary>
        /// A single byte carrying only the error code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NegativeAnswer
        {
            public byte errorCode;
        }

        #endregion AUXILIARY

        #endregion MDB_STRUCTURES

    }
}

namespace MultiPort
{
    /// <summary>
    /// State of a communication port
    /// </summary>
    public enum portState
    {
        /// <summary>
        /// Members take the default values 0 to 4 in declaration order, so NotOpen is the default
        /// value of the enum.
        /// </summary>
        NotOpen,
        Open,
        Downloading,
        ConnectError,
        DownloadingError
    }
}
