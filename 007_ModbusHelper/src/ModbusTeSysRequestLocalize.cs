using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create localize request for terminal modbus
    /// </summary>
    public class ModbusTeSysRequestLocalize : ModbusRequestLocalize
    {
        /// <summary>
        /// To setup the localize request
        /// </summary>
        /// <param name="UnitID">Unitid of the drive on which the localize request is operated</param>
        public ModbusTeSysRequestLocalize(byte UnitID)
            : base(UnitID)
        {
        }
        /// <summary>
        /// To get the localize request receieved to the modbus interface
        /// </summary>
        /// <returns>Returns the localize request</returns>
        public override List<byte> GetRequestData()
        {
            // Replaces the base body; the unit ID is still first, and the inherited
            // AnalyzeResponse checks the reply.
            byte[] bArr = { (byte)'\x10',(byte)'\x21',(byte)'7',(byte)'\x0',(byte)'\x1',(byte)'\x2',(byte)'\x0',(byte)'\x8'
                        };
            m_TxData.AddRange(bArr);
            return m_TxData;
        }        
    }
}
