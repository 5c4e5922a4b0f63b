using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create optimized read IP address request
    /// </summary>
    public class ModbusRequestReadOptIP : ModbusRequest
    {
        private string m_IP = String.Empty;
        private string m_Mask = String.Empty;
        private string m_Gateway = String.Empty;
        private byte m_Mode;
        private byte m_InterfaceID;
        /// <summary>
        /// To get the IP address received from drive
        /// </summary>
        public string IP
        {
            get
            {
                return m_IP;
            }
        }
        /// <summary>
        /// To get the mask address received from drive
        /// </summary>
        public string Mask
        {
            get
            {
                return m_Mask;
            }
        }
        /// <summary>
        /// To get the gateway address received from drive
        /// </summary>
        public string Gateway
        {
            get
            {
                return m_Gateway;
            }
        }
        /// <summary>
        /// To get the mode (Enable or Disable)
        /// </summary>
        public byte Mode
        {
            get
            {
                return m_Mode;
            }
        }
        /// <summary>
        /// To create the IP address read request
        /// </summary>
        /// <param name="UnitID">Unit id of the drive</param>
        /// <param name="InterfaceID">Modbus/TCPIP (1)    Modbus serial (2)</param>
        public ModbusRequestReadOptIP(byte UnitID, byte InterfaceID)
            : base(UnitID)
        {
            m_InterfaceID = InterfaceID;
        }
        /// <summary>
        /// To get the readIP request formation as per modbus messaging specification.
        /// </summary>
        /// <returns>Read IP request list</returns>
        public override List<byte> GetRequestData()
        {
            // Fixed body; it matches ModbusRequestReadIP except the last byte, 2 here and 1 there.
            byte[] bArr = { (byte)'3',0x04,0x08,
                          8, //EnuID
                          0,0,0,  //Data
                          4, //DataVal
                          0,1, //PotAddr
                          0,3, // Profibus instance
                          2 //InterfaceID
                        };
            m_TxData.AddRange(bArr);
            return m_TxData;
        }
        /// <summary>
        /// Analyze the result of the readOpIP request
        /// </summary>
        /// <param name="RxData">Data to be analyzed</param>
        /// <returns>Returns the result of the request</returns>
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

            // Only an exact 28-byte reply is parsed: mode at 15, address at 16 to 19, mask at 20
            // to 23, gateway at 24 to 27.
            if (m_RxData.Count == 28)
            {
                m_Mode = m_RxData[15];
                int iOffset = 16;
                // Each byte is printed in decimal and joined with dots.
                m_IP = m_RxData[iOffset].ToString() + "." + m_RxData[iOffset + 1].ToString() + "." + m_RxData[iOffset + 2].ToString() + "." + m_RxData[iOffset + 3].ToString();
                iOffset = 20;
                m_Mask = m_RxData[iOffset].ToString() + "." + m_RxData[iOffset + 1].ToString() + "." + m_RxData[iOffset + 2].ToString() + "." + m_RxData[iOffset + 3].ToString();
                iOffset = 24;
                m_Gateway = m_RxData[iOffset].ToString() + "." + m_RxData[iOffset + 1].ToString() + "." + m_RxData[iOffset + 2].ToString() + "." + m_RxData[iOffset + 3].ToString();
                m_Result = EResult.E_OK;
            }
            else
            {
                // Any other length leaves IP, Mask, Gateway and Mode at their previous values,
                // which are empty or zero on first use.
                m_Result = EResult.E_INVALIDSIZE;
            }
            return m_Result;
        }
    }
}
