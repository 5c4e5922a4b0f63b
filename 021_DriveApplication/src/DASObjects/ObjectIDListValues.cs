/*
 * Decodes a raw drive-to-drive status buffer into a D2DStatusObj. D2DStatus.DecodeData
 * deserializes the bytes into a D2DDASObject through Structure.DeserializeStruct. It copies the
 * identifiers, casts the role and state codes to their enums, and splits devStateData into four
 * boolean flags. It also expands the registeredDevices and availableDevices masks into 32-entry
 * arrays, one entry per bit. Any exception during decoding gives null instead of a partly filled
 * object.
 */
using System;
using UtilsUC;

namespace DriveApplication.DASObjects
{
    /// <summary>
    /// Structure d'une Donnée de Statut Drive To Drive
    /// </summary>
    public class D2DStatusObj
    {
        public int m_deviceID;
        public D2DRole m_role;
        public int m_masterID;
        public D2DState m_state;
        public bool m_masterSet;
        public bool m_dupID;
        public bool m_dupMasterRole;
        public bool m_outRangeID;
        /// <summary>
        /// Entry i is true when bit i of the decoded mask is set, for i from 0 to 31.
        /// </summary>
        public bool[] m_registeredDevices;
        public bool[] m_availableDevices;
    }

    /// <summary>
    /// Décodage des données Drive to Drive
    /// </summary>
    public static class D2DStatus
    {
        public static D2DStatusObj DecodeData(string oid, byte[] dataBuffer)
        {
            D2DStatusObj retObj = null;
            try
            {
                D2DDASObject objD2D = Structure.DeserializeStruct<D2DDASObject>(dataBuffer);

                retObj = new D2DStatusObj();
                retObj.m_deviceID = objD2D.deviceID;
                retObj.m_role = (D2DRole)objD2D.deviceRole;
                retObj.m_masterID = objD2D.masterID;
                retObj.m_state = (D2DState)objD2D.d2DState;
                // Only bits 1 to 4 of devStateData (0x02, 0x04, 0x08, 0x10) are read, one flag
                // each; bit 0 and the higher bits are ignored.
                retObj.m_masterSet = ((objD2D.devStateData & 0x02) == 0x02);
                retObj.m_dupID = ((objD2D.devStateData & 0x04) == 0x04);
                retObj.m_dupMasterRole = ((objD2D.devStateData & 0x08) == 0x08);
                retObj.m_outRangeID = ((objD2D.devStateData & 0x10) == 0x10);
                retObj.m_registeredDevices = new bool[32];
                retObj.m_availableDevices = new bool[32];
                for (int i = 0; i < 32; i++)
                {
                    // For a mask of 0x05, entries 0 and 2 are true and the other thirty are false.
                    retObj.m_registeredDevices[i] = (((objD2D.registeredDevices >> i) & 1) == 1);
                    retObj.m_availableDevices[i] = (((objD2D.availableDevices >> i) & 1) == 1);
                }
            }
            catch (Exception)
            {
                // Any exception raised while decoding discards the partly filled object, so
                // callers get either a complete result or null.
                retObj = null;
            }
            return retObj;
        }
    }
}
