using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create read N words request
    /// </summary>
    public class ModbusRequestReadNWords : ModbusRequest
    {
        private ushort m_LogicalAddress;
        private ushort m_ReadCount;
        private ushort[] m_Values;
        /// <summary>
        /// Setup the modbus register request
        /// </summary>
        /// <param name="UnitID">Unit id of drive</param>
        /// <param name="AdlAdr">Adl Address of the register</param>
        /// <param name="ReadCount">no.of words of data to be read</param>
        public ModbusRequestReadNWords(byte UnitID, ushort AdlAdr, ushort ReadCount)
            : base(UnitID)
        {
            m_LogicalAddress = AdlAdr;
            m_ReadCount = ReadCount;
        }
        /// <summary>
        /// To get the modbus register request
        /// </summary>
        /// <returns>Modbus request list</returns>
        public override List<byte> GetRequestData()
        {
            // Function code, start address and word count, each big-endian; address 3201 with
            // count 2 gives 03 0C 81 00 02.
            m_TxData.Add(REQCODE_READ_N_WORD);
            m_TxData.Add((byte)(m_LogicalAddress >> 8));
            m_TxData.Add((byte)(m_LogicalAddress));
            m_TxData.Add((byte)(m_ReadCount >> 8));
            m_TxData.Add((byte)(m_ReadCount));
            return m_TxData;
        }
        /// <summary>
        /// Analyze the result of the modbus request
        /// </summary>
        /// <param name="RxData">Data to be analyzed</param>
        /// <returns>Returns the result of the request</returns>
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
            // Needs unit ID, function code and byte count plus 2 bytes per word, so 2 words need
            // at least 7 bytes.
            if (m_RxData.Count < (m_ReadCount*2 + 3) )
            {
                return EResult.E_INVALIDSIZE;
            }
            // Drops the unit ID and function code; the byte count is read next and discarded
            // without comparing it to m_ReadCount.
            m_RxData.RemoveRange(0, 2);
            if (m_RxData.Count < 2)
            {
                return EResult.E_INVALIDSIZE;
            }          
            GetU08AndMove(); //remove block size
            // Values stays null until a reply has been parsed successfully.
            m_Values = new ushort[m_ReadCount];
            for (int i = 0; i < m_ReadCount; i++)
            {
                m_Values[i] = GetU16AndMove();
            }
            return m_Result;
        }
        /// <summary>
        /// Gets the read request response list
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
