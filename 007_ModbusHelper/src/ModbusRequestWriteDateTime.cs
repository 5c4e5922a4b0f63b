using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create write date and time request
    /// </summary>
    public class ModbusRequestWriteDateTime : ModbusRequest
    {
        private byte _year, _month, _day, _hour, _min;
        private ushort _seconds;

        public DriveDateTime DateAndTimeInfo { get; private set; }

        /// <summary>
        /// To create the date and time write request
        /// </summary>
        /// <param name="UnitID">Unit id of the drive</param>
        public ModbusRequestWriteDateTime(byte UnitID, int year, int month, int day, int hour, int min, int seconds)
            : base(UnitID)
        {
            // Each cast keeps the low 8 bits only, so 300 becomes 44.
            _year = (byte)year;
            _month = (byte)month;
            _day = (byte)day;
            _hour = (byte)hour;
            _min = (byte)min;
            // Seconds are scaled by 60 and sent as the big-endian word the read reply carries: 5
            // becomes 300, sent as 01 2C.
            int deviceSeconds = seconds * 60;
            _seconds = (ushort)deviceSeconds;
            DateAndTimeInfo = new DriveDateTime();
            // DateAndTimeInfo gets the unscaled values passed by the caller.
            DateAndTimeInfo.UpdateDataTimeValues(year, month, day, hour, min, seconds);
        }

        /// <summary>
        /// To analyze the result of the write date and time request
        /// </summary>
        /// <param name="RxData">Data to be analyzed</param>
        /// <returns>Returns the result of the request</returns>
        public override EResult AnalyzeResponse(List<byte> RxData)
        {            
            m_RxData = RxData;
            m_Result = EResult.E_NOTOK;
            // Checked before the exception test, so exception replies under 12 bytes report
            // E_INVALIDSIZE.
            if (m_RxData.Count < 12)
            {
                return EResult.E_INVALIDSIZE;
            }
            if (IsErrorResponse())
            {
                return EResult.E_EXCEPTION;
            }
            // Date and Time are built from the values given to the constructor, not from the
            // reply.
            DateAndTimeInfo.UpdateDriveDateTime();    
            return EResult.E_OK;
        }

        public override List<byte> GetRequestData()
        {
            byte[] bArr = { (byte)'+', (byte)'\x10',(byte)'\x0',(byte)'\x0',
                          _year,//Year
                          _month,//Month
                          _day,//Day
                          _hour,//Hour
                          _min,//min
                          (byte)(_seconds >> 8), (byte)_seconds,//seconds
                        };
            m_TxData.AddRange(bArr);
            return m_TxData;
        }
    }
}
