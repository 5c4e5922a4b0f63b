/*
 * Parses a supervision parameter response buffer into a list of MSMonitorDataObj.
 * MSMonitor.DecodeData reads a header giving the record count, then walks the buffer with one
 * running byte offset. Each record starts with a result/adl block. Only when result is 0 does a
 * type byte follow, and its bits select one of four value layouts; the two fixed-point layouts
 * also carry a trailing run of unit entries. Every read advances the offset by the marshaled size
 * of the structure just read, so a wrong layout shifts every later record. An unknown type or any
 * exception makes the whole call return null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UtilsUC;

namespace DriveApplication.DASObjects
{
    /// <summary>
    /// Structure d'une Donnée de Paramètre de Supervision
    /// </summary>
    public class MSMonitorDataObj
    {
        public UInt16 m_adl;
        public D2DRes m_result;
        public ParamType m_type;
        public bool m_signed;
        public string m_value;
        public int m_valueDot;
        public string m_unit;
    }

    /// <summary>
    /// Décodage des données de paramètres de supervision
    /// </summary>
    public static class MSMonitor
    {
        public static IList<MSMonitorDataObj> DecodeData(string sid, byte[] dataBuffer)
        {
            // Never set to true; the default branch ANDs it into retLoc so that an unknown type
            // counts as a failure.
            bool ret = false;
            IList<MSMonitorDataObj> result = null;
            // Byte offset of the next structure to read; every read below is followed by advancing
            // it by that structure's marshaled size.
            int position = 0;
            
            try
            {
                // entête
                MSMonitorServiceRespHeader header = Structure.DeserializeStruct<MSMonitorServiceRespHeader>(dataBuffer, position);
                position += Marshal.SizeOf(typeof(MSMonitorServiceRespHeader));
                for (int i = 0; i < header.nbOfMsMonitorData; i++)
                {
                    // The "retLoc &= true" lines in the cases leave this unchanged, so only the
                    // default branch can clear it.
                    bool retLoc = true;
                    MSMonitorDataObj paramMonitoringDataRespLocObj = new MSMonitorDataObj();
                    MSMonitorDataRes paramMonitoringDataRespLoc = Structure.DeserializeStruct<MSMonitorDataRes>(dataBuffer, position);
                    position += Marshal.SizeOf(typeof(MSMonitorDataRes));

                    // analyse du resultat
                    paramMonitoringDataRespLocObj.m_result = (D2DRes)paramMonitoringDataRespLoc.result;
                    // adl is copied before the result check, so a record that reports an error
                    // still identifies its parameter.
                    paramMonitoringDataRespLocObj.m_adl = paramMonitoringDataRespLoc.adl;

                    // Si result est égal a 0 on traite la donnée
                    if (paramMonitoringDataRespLoc.result == 0x0)
                    {
                        MSMonitorData paramMonitoringDataType = Structure.DeserializeStruct<MSMonitorData>(dataBuffer, position);
                        position += Marshal.SizeOf(typeof(MSMonitorData));
                        // Bit 3 is the sign flag and bits 4 to 7 are the type, while bits 0 to 2
                        // are not read. For example, 0x18 gives signed = 1 and type = 1, a signed
                        // 16-bit fixed-point value.
                        int signed = ((paramMonitoringDataType.type >> 3) & 0x01);
                        int type = ((paramMonitoringDataType.type >> 4) & 0x0F);
                        paramMonitoringDataRespLocObj.m_signed = (signed == 0x01);
                        paramMonitoringDataRespLocObj.m_type = (ParamType)type;

                        // Only cases 1 and 2 set this, so list and register values never read unit
                        // entries.
                        int nbUnitToAnalyse = 0;
                        switch (type)
                        {
                            case 0:
                                MSMonitorDataList paramMonitoringDataList = Structure.DeserializeStruct<MSMonitorDataList>(dataBuffer, position);
                                position += Marshal.SizeOf(typeof(MSMonitorDataList));
                                paramMonitoringDataRespLocObj.m_value = Convert.ToString(paramMonitoringDataList.value);
                                retLoc &= true;
                                break;

                            case 1: // U16 Fixed Point
                                MSMonitorDataNum16 paramMonitoringDataNum16 = Structure.DeserializeStruct<MSMonitorDataNum16>(dataBuffer, position);
                                position += Marshal.SizeOf(typeof(MSMonitorDataNum16));
                                // When the sign flag is set, the (Int16) cast reads the raw bits
                                // as two's complement, so 0xFFFE becomes "-2" instead of "65534".
                                paramMonitoringDataRespLocObj.m_value = paramMonitoringDataRespLocObj.m_signed ? Convert.ToString((Int16)paramMonitoringDataNum16.value) : Convert.ToString(paramMonitoringDataNum16.value);
                                // m_value keeps the unscaled integer; the decimal position is
                                // stored separately in m_valueDot.
                                paramMonitoringDataRespLocObj.m_valueDot = paramMonitoringDataNum16.valueDot;
                                nbUnitToAnalyse = paramMonitoringDataNum16.valueUnitSize;
                                retLoc &= true;
                                break;

                            case 2: // U32 Fixed Point
                                MSMonitorDataNum32 paramMonitoringDataNum32 = Structure.DeserializeStruct<MSMonitorDataNum32>(dataBuffer, position);
                                position += Marshal.SizeOf(typeof(MSMonitorDataNum32));
                                // Same signed reinterpretation as the 16-bit case, here over 32
                                // bits.
                                paramMonitoringDataRespLocObj.m_value = paramMonitoringDataRespLocObj.m_signed ? Convert.ToString((Int32)paramMonitoringDataNum32.value) : Convert.ToString(paramMonitoringDataNum32.value);
                                paramMonitoringDataRespLocObj.m_valueDot = paramMonitoringDataNum32.valueDot;
                                nbUnitToAnalyse = paramMonitoringDataNum32.valueUnitSize;
                                retLoc &= true;
                                break;

                            case 3:
                                MSMonitorDataReg16 paramMonitoringDataReg16 = Structure.DeserializeStruct<MSMonitorDataReg16>(dataBuffer, position);
                                position += Marshal.SizeOf(typeof(MSMonitorDataReg16));
                                paramMonitoringDataRespLocObj.m_value = Convert.ToString(paramMonitoringDataReg16.value);
                                retLoc &= true;
                                break;

                            default:
                                // An unrecognised type has no known size, so the offset cannot be
                                // advanced past it; retLoc becomes false and decoding stops.
                                retLoc &= ret;
                                break;
                        }

                        // Analyse des unités
                        if (nbUnitToAnalyse != 0)
                        {
                            string unit = String.Empty;
                            // Unit entries follow the value in order. For a valueUnitSize of 2,
                            // two entries are read and the string forms of their unitVal are
                            // concatenated.
                            for (int j = 0; j < nbUnitToAnalyse; j++)
                            {
                                MSMonitorDataUnit paramMonitoringDataUnit = Structure.DeserializeStruct<MSMonitorDataUnit>(dataBuffer, position);
                                position += Marshal.SizeOf(typeof(MSMonitorDataUnit));
                                unit += Convert.ToString(paramMonitoringDataUnit.unitVal);
                                retLoc &= true;
                            }
                            // Set only when units were present; otherwise m_unit stays null.
                            paramMonitoringDataRespLocObj.m_unit = unit;
                        }
                    }

                    // Si une erreur a été detecté on stop tout
                    if (retLoc == true)
                    {
                        // Liste de donnée
                        if (result == null)
                        {
                            // Created on the first kept record, so a header announcing zero
                            // records returns null rather than an empty list.
                            result = new List<MSMonitorDataObj>();
                        }

                        // Ajout de la donnée
                        result.Add(paramMonitoringDataRespLocObj);
                    }
                    else
                    {
                        // Si false on purge result
                        result = null;
                        // A single bad record discards the records already decoded as well, and
                        // leaves the rest of the buffer unread.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading also discards every record decoded so far.
                result = null;
            }
            return result;
        }
    }
}
