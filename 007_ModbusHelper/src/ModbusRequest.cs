using System;
using System.Collections.Generic;
using System.Linq;

namespace ModbusHelper
{
    /// <summary>
    /// To define the base modbus request from which all the specific requests are derived
    /// </summary>
    public abstract class ModbusRequest
    {
        /// <summary>
        /// E_TIMEOUT is the value a request holds before any response is analyzed.
        /// </summary>
        public enum EResult
        {
            E_NOTOK,
            E_OK,
            E_TIMEOUT,
            E_EXCEPTION,
            E_CRCERROR,
            E_INVALIDSIZE,
            E_FATALERROR,
            E_NOTWELLFORMED,
            E_UMASERROR,
            E_NODATA,
            E_SVCERROR
        }

        /// <summary>
        /// Addresses are decimal; the trailing comments give the same values in hex.
        /// </summary>
        public const ushort ADL_ETA = 3201; /* R/-  - FRD - 0x0C81 - State of the drive */
        public const ushort ADL_C1SV = 3403; /* R/-  - FRH - 0x0D4B - Speed setpoint of the drive ramp                                       */
        public const ushort ADL_PAN0 = 3340; /* R/W  - FRD - 0x0D0C - Current application fault number                                      */
        public const ushort ADL_PCN0 = 3320; /* -/W  - FRD - 0x0CF8 - Clear fault command                                                    */
        public const ushort ADL_MODE = 1500; /* -/W - ENUM/signed32 (default = 1)- 0x05DC */
        public const ushort ADL_CMI = 8504; /* R/W -  UINT16 (default = 0)  -0x2138 - Last stop eventParameter changed scale to r 100 %         */
        public const ushort ADL_HMIS = 3240; /* R/-  - ENUM - 0x0CA8 - HMIS module state */
        public const ushort ADL_PWT = 2031;  /* R/W  - word (WORD) - 0x07EF Command word for controlled power down. */
        public const ushort ADL_FWCD = 65498; // Start Source-DEV0311 from SMC plus
        public const ushort ADL_FWST = 65499; // Stop Source-DEV0312 from SMC plus

        /// <summary>
        /// Standard Modbus function codes for reading holding registers and writing multiple
        /// registers.
        /// </summary>
        protected const byte REQCODE_READ_N_WORD = 0x03;
        protected const byte REQCODE_WRITE_N_WORD = 0x10;

        protected byte m_ErrorCode;
        
        public abstract List<byte> GetRequestData();
        public abstract EResult AnalyzeResponse(List<byte> RxData);

        /// <summary>
        /// Used only by the parameterless constructor, which does not put the unit ID into
        /// m_TxData.
        /// </summary>
        private byte m_UnitID = 0xF8;

        /// <summary>
        /// To hold the result description of the request
        /// </summary>
        protected string m_ResultStr = String.Empty;
        /// <summary>
        /// To hold the result of the modbus request returned by client
        /// </summary>
        protected EResult m_Result = EResult.E_TIMEOUT;
        /// <summary>
        /// To hold the data received from the drive
        /// </summary>
        protected List<byte> m_RxData = new List<byte>();
        /// <summary>
        /// To hold the data to be transmitted
        /// </summary>
        protected List<byte> m_TxData = new List<byte>();
        /// <summary>
        /// To get the output of the result
        /// </summary>
        public string ResultStr
        {
            get
            {
                return this.m_ResultStr;
            }
        }
        /// <summary>
        /// To get the error code
        /// </summary>
        public byte ErroCode
        {
            get
            {
                return m_ErrorCode;
            }
        }
        /// <summary>
        /// Module constructor initializes with the defaultParameters of read
        /// </summary>
        public ModbusRequest()
        {
            m_Result = EResult.E_TIMEOUT;
        }
        /// <summary>
        /// Module constructor which will create a request for the given unit id
        /// </summary>
        /// <param name="UnitID"></param>
        public ModbusRequest(byte UnitID)
        {
            m_UnitID = UnitID;
            m_Result = EResult.E_TIMEOUT;
            m_TxData.Clear();
            // Every GetRequestData appends after this byte and returns the same list, so it must
            // be called only once per instance or the body is duplicated.
            m_TxData.Add(m_UnitID);
        }

        /// <summary>
        /// The Get readers consume from the front of m_RxData and throw if too few bytes remain.
        /// </summary>
        public byte GetU08AndMove()
        {
            byte val = m_RxData[0];
            m_RxData.RemoveRange(0, 1);
            return val;
        }
        public ushort GetU16AndMove()
        {
            // Big-endian: bytes 0x0C, 0x81 give 3201.
            ushort val = (ushort)((m_RxData[0] << 8) | (m_RxData[1]));
            m_RxData.RemoveRange(0, 2);
            return val;
        }
        public uint GetU32AndMove()
        {
            // Shifting into the sign bit of an int is undone by the cast, so 0x80, 0, 0, 1 gives
            // 0x80000001.
            int val = (m_RxData[0] << 24) | (m_RxData[1] << 16) | (m_RxData[2] << 8) | (m_RxData[3]);
            m_RxData.RemoveRange(0, 4);
            return (uint)val;
        }
        public void PutU08AndMove(byte Val)
        {
            m_TxData.Add(Val);
        }
        /// <summary>
        /// Written high byte first, matching GetU16AndMove.
        /// </summary>
        public void PutU16AndMove(ushort Val)
        {
            m_TxData.Add((byte)(Val >> 8));
            m_TxData.Add((byte)Val);
        }
        public void PutU32AndMove(uint Val)
        {
            m_TxData.Add((byte)(Val >> 24));
            m_TxData.Add((byte)(Val >> 16));
            m_TxData.Add((byte)(Val >> 8));
            m_TxData.Add((byte)Val);
        }
        /// <summary>
        /// Hex dump of the request; unit 1 reading one word at 3201 shows "Tx: 01 03 0C 81 00 01 ".
        /// </summary>
        public string GetRequestSr()
        {
            string str = "Tx: ";
            for (int i = 0; i < m_TxData.Count; i++)
            {
                str += String.Format("{0:X02} ", m_TxData[i]); 
            }
            return str;
        }
        public string GetResponseStr()
        {
            string str = "Rx: ";
            for (int i = 0; i < m_RxData.Count; i++)
            {
                str += String.Format("{0:X02} ", m_RxData[i]);
            }
            return str;
        }
        public bool IsErrorResponse()
        {
            // Too short to hold an exception code, so it is not treated as an exception reply.
            if (m_RxData.Count < 3)
            {
                return false;
            }
            // Exception replies set the high bit of the function code at index 1; the exception
            // code follows at index 2.
            if ((m_RxData[1] & 0x80) == 0x80)
            {
                m_ResultStr = String.Format("Exception response: 0x{0:X02}", m_RxData[2]);
                m_ErrorCode = m_RxData[2];
                return true;
            }
            return false;
        }

    }
}
