using System;
using System.Collections.Generic;

namespace ModbusHelper
{
    /// <summary>
    /// To create WriteIPAddress request
    /// </summary>
    public class ModbusRequestWriteIP : ModbusRequest
    {
        private string m_IP = String.Empty;
        private string m_Mask = String.Empty;
        private string m_Gateway = String.Empty;
        private byte m_Mode;
        /// <summary>
        /// To create the IP address write request
        /// </summary>
        /// <param name="UnitID">Unit id of the drive</param>
        /// <param name="Mode">define modbus mode</param>
        /// <param name="IP">IP address of the drive</param>
        /// <param name="Mask">Subnet mask</param>
        /// <param name="Gateway">Network gateway address</param>
        public ModbusRequestWriteIP(byte UnitID, byte Mode, string IP, string Mask, string Gateway)
            : base(UnitID)
        {
            this.m_IP = IP;
            this.m_Mask = Mask;
            this.m_Gateway = Gateway;
            m_Mode = Mode;
        }

        /// <summary>
        /// To analyze the result of the WriteIP request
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
            // Any non-exception reply of at least 3 bytes counts as success.
            return EResult.E_OK;
        }

        public override List<byte> GetRequestData()
        {
            // An address that is not four dot-separated numbers from 0 to 255 becomes null; a null
            // string throws in Split instead.
            byte[] ip = CheckIP(m_IP);
            byte[] mask = CheckIP(m_Mask);
            byte[] gateway = CheckIP(m_Gateway);

            if (ip == null || mask == null || gateway == null)
            {
                // A null body makes SendRequest send nothing and return E_TIMEOUT.
                return null;
            }

            // 15 fixed bytes, then mode and 4 bytes each of address, mask and gateway: 28 bytes
            // after the unit ID. Interface byte is 1 here and 2 in ModbusRequestWriteOptIP.
            byte[] bArr = { (byte)'3',0x05,0x08,
                          8, //EnuID
                          0,0,0, //Data
                          (byte)0x13, //DataVal
                          0,1, //PotAddr
                          0,3, // Profibus instance
                          1,//InterfaceID
                         0,(byte)'\r'
                        };
            m_TxData.AddRange(bArr);
            m_TxData.Add(m_Mode);
            for (int i = 0; i < 4; i++)
            {
                m_TxData.Add(ip[i]);
            }
            for (int i = 0; i < 4; i++)
            {
                m_TxData.Add(mask[i]);
            }
            for (int i = 0; i < 4; i++)
            {
                m_TxData.Add(gateway[i]);
            }
            return m_TxData;
        }

        /// <summary>
        /// To check the IP address passed is a valid IP address
        /// </summary>
        /// <param name="IP">IP address to validate</param>
        /// <returns>Returns the IP address if valid else null</returns>
        private byte[] CheckIP(string IP)
        {
            string[] addr = IP.Split('.');
            if (addr.Length != 4)
            {
                return null;
            }
            byte[] returnIP = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                // byte.TryParse rejects empty parts and values above 255, so a part such as "256"
                // fails the whole address.
                if (!byte.TryParse(addr[i], out returnIP[i]))
                {
                    return null;
                }
            }
            return returnIP;
        }
    }
}
