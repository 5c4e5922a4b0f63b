using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create localize request
    /// </summary>
    public class ModbusRequestLocalize : ModbusRequest
    {
        /// <summary>
        /// To setup the localize request
        /// </summary>
        /// <param name="UnitID">Unitid of the drive on which the localize request is operated</param>
        public ModbusRequestLocalize(byte UnitID)
            : base(UnitID)
        {
        }
        /// <summary>
        /// To get the localize request receieved to the modbus interface
        /// </summary>
        /// <returns>Returns the localize request</returns>
        public override List<byte> GetRequestData()
        {
            // Fixed body with no parameters; only the unit ID placed first by the constructor
            // varies.
            byte[] bArr = { (byte)'3',0x0B,0x08,
                          8, //EnuID
                          0,0,0,  
                          4, //Object ID
                          0,4,
                          3,0, // CPL_ACCO_LANGU_SELECT
                          0 // CPL_LOCAL_SPEC_FW
                        };
            m_TxData.AddRange(bArr);
            return m_TxData;
        }
        /// <summary>
        /// To anlayze the localize request response
        /// </summary>
        /// <param name="RxData">Response list received from the drive</param>
        /// <returns>Returns the result of the localize request</returns>
        public override EResult AnalyzeResponse(List<byte> RxData)
        {
            m_RxData = RxData;
            m_Result = EResult.E_NOTOK;
            // Direct returns leave m_Result at E_NOTOK.
            if (m_RxData.Count < 3)
            {
                return EResult.E_INVALIDSIZE;
            }
            if (IsErrorResponse())
            {
                return EResult.E_EXCEPTION;
            }            
            // Any non-exception reply of at least 3 bytes counts as success; its content is not
            // checked.
            return EResult.E_OK;
        }
    }
}
