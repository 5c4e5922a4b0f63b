using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create check secuirty request
    /// </summary>
    public class ModbusRequestCheckSecurity : ModbusRequest
    {       
        private byte m_InterfaceID;
        private bool m_SecurityEnabled;

        public bool SecurityEnabled
        {
            get
            {
                return m_SecurityEnabled;
            }
        }
        /// <summary>
        /// To setup the check security request
        /// </summary>
        /// <param name="UnitID">Unitid of the drive on which the security to be checked</param>
        /// <param name="InterfaceID">Modbus/TCPIP (1)    Modbus serial (2)</param>
        public ModbusRequestCheckSecurity(byte UnitID, byte InterfaceID)
            : base(UnitID)
        {
            m_InterfaceID = InterfaceID;
        }
        /// <summary>
        /// To get the check secuirty request receieved to the modbus interface
        /// </summary>
        /// <returns>Returns the checksecuirty request</returns>
        public override List<byte> GetRequestData()
        {
            // Fixed body with no parameters; the interface ID from the constructor is not part of
            // it.
            byte[] bArr = { 0x53, 0x17, 0x01, 0x01, 0x09, 0x00, 0x01, 0x01 ,0x04,0xFF,0xFF,0xFF,0xFF,0x1,0xDB};
            m_TxData.AddRange(bArr);
            return m_TxData;
        }
        /// <summary>
        /// To anlayze the check secuirty request response
        /// </summary>
        /// <param name="RxData">Response list received from the drive</param>
        /// <returns>Returns the result of the check secuirty request</returns>
        public override EResult AnalyzeResponse(List<byte> RxData)
        {
            m_RxData = RxData;
            m_Result = EResult.E_NOTOK;
            if (m_RxData.Count < 3)
            {
                return EResult.E_INVALIDSIZE;
            }
            if (IsErrorResponse())
            {
                return EResult.E_EXCEPTION;
            }
            // Only an exact 17-byte reply is parsed; any nonzero last byte counts as enabled.
            if (m_RxData.Count == 17)
            {
                m_SecurityEnabled = System.Convert.ToBoolean(m_RxData[16]);
                m_Result = EResult.E_OK;
            }
            else
            {
                // SecurityEnabled keeps its previous value, which is false until a 17-byte reply
                // arrives.
                m_Result = EResult.E_INVALIDSIZE;
            }
            return m_Result;
        }
    }
}
