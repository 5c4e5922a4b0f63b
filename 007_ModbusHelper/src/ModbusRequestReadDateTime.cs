using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To read the date and time from drive
    /// </summary>
    public class ModbusRequestReadDateTime : ModbusRequest
    {
        public DriveDateTime DateAndTimeInfo { get; private set; }

        /// <summary>
        /// To create the date and time read request
        /// </summary>
        public ModbusRequestReadDateTime(byte UnitID)
            : base(UnitID)
        {
            // Pre-filled with the local clock, so DateAndTimeInfo holds values even if no valid
            // reply arrives.
            DateAndTimeInfo = new DriveDateTime();
            DateAndTimeInfo.SetCurrentDateTime();
        }

        /// <summary>
        /// To analyze the result of the read date and time request
        /// </summary>
        /// <param name="RxData">Data to be analyzed</param>
        /// <returns>Returns the result of the request</returns>
        public override EResult AnalyzeResponse(List<byte> RxData)
        {
            try
            {
                m_RxData = RxData;
                m_Result = EResult.E_NOTOK;
                // Runs before the exception check, so a short exception reply is reported as
                // E_INVALIDSIZE, not E_EXCEPTION.
                if (m_RxData.Count < 12 || m_RxData.Count > 12)
                {
                    return EResult.E_INVALIDSIZE;
                }
                if (IsErrorResponse())
                {
                    return EResult.E_EXCEPTION;
                }

                if (m_RxData.Count == 12)
                {
                    int iOffset = 5;
                    // The year is a single byte such as 24; UpdateDriveDateTime expands it to four
                    // digits.
                    DateAndTimeInfo.Year = m_RxData[iOffset];
                    iOffset = 6;
                    DateAndTimeInfo.Month = m_RxData[iOffset];
                    iOffset = 7;
                    DateAndTimeInfo.DayOfTheMonth = m_RxData[iOffset];
                    iOffset = 8;
                    DateAndTimeInfo.Hour = m_RxData[iOffset];
                    iOffset = 9;
                    DateAndTimeInfo.Minutes = m_RxData[iOffset];
                    iOffset = 10;
                    // The two bytes form a big-endian word divided by 60, reversing the factor of
                    // 60 used on write; 01 2C gives 5, and the integer division drops remainders.
                    var seconds = ((m_RxData[iOffset] << 8) | m_RxData[iOffset + 1])/60;
                    DateAndTimeInfo.Seconds = seconds;
                    m_Result = EResult.E_OK;
                    // Any failure while building the strings is swallowed inside, so E_OK still
                    // stands.
                    DateAndTimeInfo.UpdateDriveDateTime();
                }
            }
            catch (Exception)
            {
                // Catches index or other errors raised while reading the reply.
                m_Result = EResult.E_EXCEPTION;
                return m_Result;
            }
            return m_Result;
        }

        public override List<byte> GetRequestData()
        {
            byte [] bArr = { (byte)'+', (byte)'\x0F',(byte)'\x0' };
            m_TxData.AddRange(bArr);
            return m_TxData;
        }
    }
}
