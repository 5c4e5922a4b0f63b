using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create write N words request
    /// </summary>
    public class ModbusRequestWriteNWords : ModbusRequest
    {
        private ushort m_LogicalAddress;
        private ushort m_WriteCount;
        private ushort[] m_Values;
        /// <summary>
        /// To setup the modbus N word write request by passing the neccessary parameters
        /// </summary>
        /// <param name="UnitID">Unitid of the drive</param>
        /// <param name="AdlAdr">AdlAddress of the register</param>
        /// <param name="WriteCount">No.of words of data to write</param>
        /// <param name="Values">Value to be written</param>
        public ModbusRequestWriteNWords(byte UnitID, ushort AdlAdr, ushort WriteCount, ushort[] Values)
            : base(UnitID)
        {
            m_LogicalAddress = AdlAdr;
            m_WriteCount = WriteCount;
            m_Values = Values;
        }
        /// <summary>
        /// To get the Nwords write request to be send to drive
        /// </summary>
        /// <returns>Returns request list</returns>
        public override List<byte> GetRequestData()
        {
            m_TxData.Add(REQCODE_WRITE_N_WORD);
            m_TxData.Add((byte)(m_LogicalAddress >> 8));
            m_TxData.Add((byte)(m_LogicalAddress));
            m_TxData.Add((byte)(m_WriteCount >> 8));
            m_TxData.Add((byte)(m_WriteCount));
            // The byte count fits in one byte, so a WriteCount of 128 gives 256, which is sent as
            // 0.
            m_TxData.Add((byte)(m_WriteCount * 2));
            // Every entry of Values is sent regardless of WriteCount, so Values.Length must equal
            // WriteCount; a null array throws here.
            foreach (ushort val in Values)
            {
                m_TxData.Add((byte)(val >> 8));
                m_TxData.Add((byte)(val));
            }
            return m_TxData;
        }
        /// <summary>
        /// Analyze the response of the Nwords write request
        /// </summary>
        /// <param name="RxData">Response data to be analyzed from drive</param>
        /// <returns>Returns the result of the request possitive or error</returns>
        public override EResult AnalyzeResponse(List<byte> RxData)
        {
            m_RxData = RxData;
            // Starts as E_OK because the early returns below do not update m_Result.
            m_Result = EResult.E_OK;
            if (m_RxData.Count < 3)
            {
                return EResult.E_INVALIDSIZE;
            }
            if (IsErrorResponse())
            {
                return EResult.E_EXCEPTION;
            }
            // A normal reply is exactly 6 bytes: unit ID, function code, then the echoed address
            // and count.
            if (m_RxData.Count != 6)
            {
                return EResult.E_INVALIDSIZE;
            }
            // Drops the unit ID and function code so the echo can be compared with what was sent.
            m_RxData.RemoveRange(0, 2);
            if (GetU16AndMove() != m_LogicalAddress)
            {
                return EResult.E_NOTWELLFORMED;
            }
            if (GetU16AndMove() != m_WriteCount)
            {
                return EResult.E_NOTWELLFORMED;
            }
            return m_Result;
        }
        /// <summary>
        /// To get the Values passed
        /// </summary>
        public ushort[] Values
        {
            get
            {
                return this.m_Values;
            }
        }
    }
}
