/*
 * Requests parameter descriptions from the drive, addressed either by 16-bit ADL numbers or by
 * code strings, and decodes each returned description into a ParamDesc. The two Encode overloads
 * differ only in the format-type byte after the count and in how each entry is written. Decode
 * walks the specific data with one cursor. Each parameter has a status byte. An OK status is
 * followed by a fixed 7-byte header and then a tail whose layout depends on the type, and the
 * tail's full size is checked before it is read. A detected shortfall returns early with
 * Resp_InvLng.
 */
using static DriveTransportServices.DriveServices_Definition;
using static DriveTransportServices.DriveTransportTypes;
using System.Collections.Generic;
using System.Text;

namespace DriveTransportServices.Params_Access
{
    internal class GetParamDesc
    {
        /// <summary>
        /// Format-type byte written after the count: 0 marks the entries as two-byte ADL numbers, 1
        /// marks them as code strings.
        /// </summary>
        private const byte Format_Type_ADL = 0;
        private const byte Format_Type_CODE = 1;

        /// <summary>
        /// ADL form: count, format 0, then two bytes per ADL. Three ADLs give 1 + 1 + 3 * 2 = 8
        /// bytes. Returns null for a null list.
        /// </summary>
        internal static byte[] Encode(ushort[] paramsAdlList, BasicDriveService getParamServiceDef)
        {
            if (paramsAdlList != null)
            {
                byte Number_of_ADLORPARAMCODE = (byte)paramsAdlList.Length;
                // ServiceId is overwritten so both overloads always send ParamDesc, whatever the
                // caller set.
                getParamServiceDef.ServiceId = eServiceId.ParamDesc;
                DriveService GetParamDesc = new DriveService { basicDataService = getParamServiceDef };
                List<byte> specificData = new List<byte>();
                specificData.Add(Number_of_ADLORPARAMCODE);
                specificData.Add(Format_Type_ADL);
                foreach (var p in paramsAdlList)
                {
                    specificData.Add(Utilities.GetMostSignificantByte(p));
                    specificData.Add(Utilities.GetLeastSignificantByte(p));
                }
                GetParamDesc.SpecificDataService = specificData.ToArray();
                GetParamDesc.DataSize = (ushort)specificData.Count;
                return DriveServices_Definition.EncodeBasicFrame(GetParamDesc);
            }
            return null;
        }
        /// <summary>
        /// Code form: count, format 1, then each string's bytes appended back to back with no
        /// length prefix or separator. The count byte holds the number of strings, not the number
        /// of bytes.
        /// </summary>
        internal static byte[] Encode(string[] paramsCodeList, BasicDriveService getParamServiceDef)
        {
            if (paramsCodeList != null)
            {
                byte Number_of_ADLORPARAMCODE = (byte)paramsCodeList.Length;
                getParamServiceDef.ServiceId = eServiceId.ParamDesc;
                DriveService GetParamDesc = new DriveService { basicDataService = getParamServiceDef };
                List<byte> specificData = new List<byte>();
                specificData.Add(Number_of_ADLORPARAMCODE);
                specificData.Add(Format_Type_CODE);
                foreach (var p in paramsCodeList)
                {
                    // Encoding.Default depends on the runtime (the ANSI code page on .NET
                    // Framework, UTF-8 on .NET Core and later), so non-ASCII characters can
                    // produce different bytes.
                    specificData.AddRange(Encoding.Default.GetBytes(p));
                }
                GetParamDesc.SpecificDataService = specificData.ToArray();
                GetParamDesc.DataSize = (ushort)specificData.Count;
                return DriveServices_Definition.EncodeBasicFrame(GetParamDesc);
            }
            return null;
        }

        internal static ParamDescServiceResult Decode(byte[] response)
        {
            // Starting at Resp_InvLng means a null response, or a frame for another service, comes
            // back as Resp_InvLng with no descriptions.
            ParamDescServiceResult result = new ParamDescServiceResult { responseCode = eResponseCode.Resp_InvLng };
            if (response != null)
            {
                DriveService GetParamDesc = DecodeBasicFrame(response);
                if (GetParamDesc.basicDataService.ServiceId == eServiceId.ParamDesc)
                {
                    result.responseCode = GetParamDesc.basicDataService.ResponseCode;
                    if (GetParamDesc.basicDataService.ResponseCode == eResponseCode.Resp_OK)
                    {
                        byte[] SpecificDataService = GetParamDesc.SpecificDataService;
                        // The service-result byte and the count must both be present. With fewer
                        // bytes, only the device's response code is reported.
                        if (SpecificDataService.Length >= 2)
                        {
                            int i = 0;
                            result.serviceResult = (eServiceResult)SpecificDataService[i++];

                            ushort nbr = SpecificDataService[i++];
                            // Descriptions are parsed only for a non-zero count and a Svc_OK
                            // service result; otherwise tParamDesc stays unset.
                            if (nbr > 0 && result.serviceResult == eServiceResult.Svc_OK)
                            {
                                result.tParamDesc = new ParamDesc[nbr];
                                for (int j = 0; j < nbr; ++j)
                                {
                                    // A fresh ParamDesc is built for each entry and stored at the
                                    // end of the iteration. A non-OK status therefore stores an
                                    // entry that carries only its status.
                                    ParamDesc tmp = new ParamDesc();
                                    if (SpecificDataService.Length - i < 1)
                                    {
                                        result.responseCode = eResponseCode.Resp_InvLng;
                                        return result;
                                    }
                                    tmp.result = (eGetParamDesc)SpecificDataService[i++];
                                    // A non-OK status uses only its status byte, and the next
                                    // entry starts right after it.
                                    if (tmp.result == eGetParamDesc.Desc_OK)
                                    {
                                        // 7 = 2 address bytes + 4 code bytes + 1 type/flags byte.
                                        if (SpecificDataService.Length - i < 7)
                                        {
                                            result.responseCode = eResponseCode.Resp_InvLng;
                                            return result;
                                        }
                                        tmp.address = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);

                                        // The code is always exactly four bytes, decoded with
                                        // Encoding.Default like the strings sent by the code-form
                                        // Encode.
                                        byte[] code = new byte[4];
                                        code[0] = SpecificDataService[i++];
                                        code[1] = SpecificDataService[i++];
                                        code[2] = SpecificDataService[i++];
                                        code[3] = SpecificDataService[i++];
                                        tmp.code = Encoding.Default.GetString(code);

                                        // Type/flags byte: bits 7-4 type, bit 3 signed, bit 2
                                        // visible, bits 1-0 mutable. For example, 0x2D (0010 1101)
                                        // gives type 2, signed true, visible true and mutable 1.
                                        byte tmd = SpecificDataService[i++];
                                        tmp.type = (eType)((tmd & 0xF0) >> 4);
                                        tmp.signed  = (tmd & 0x08) >> 3 == 1;
                                        tmp.visible = (tmd & 0x04) >> 2 == 1;
                                        tmp.mutable = (eMutable)(tmd & 0x03);

                                        // What follows the header depends on the type, and each
                                        // case checks the size of its own tail before reading any
                                        // byte of it.
                                        switch (tmp.type)
                                        {
                                            case eType.MulList:
                                                // The MulList tail is a 64-byte bitmap: 64 * 8 = 512
                                                // flags, covering values 0 to 511.
                                                if (SpecificDataService.Length - i < 64)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                List<ushort> possibleValue = new List<ushort>();
                                                // Byte k (counted from 1) maps bit b (0 = lowest) to
                                                // the value (k - 1) * 8 + b. At l = 8 the mask is
                                                // 0x01 and k * 8 - l gives (k - 1) * 8; each step
                                                // doubles the mask and raises the value by one. A
                                                // first byte of 0x05 yields 0 and 2, and a second
                                                // byte of 0x01 yields 8.
                                                for (int k = 1; k <= 64; ++k)
                                                {
                                                    byte possible = SpecificDataService[i++];
                                                    byte tmsk = 0x01;
                                                    for (int l = 8; l > 0; --l)
                                                    {
                                                        if ((possible & tmsk) == tmsk)
                                                        {
                                                            possibleValue.Add((ushort)((k * 8) - l));
                                                        }
                                                        tmsk = (byte)(tmsk * 2);
                                                    }
                                                }
                                                // For MulList the set positions are stored in value
                                                // as a ushort array.
                                                tmp.value = possibleValue.ToArray();
                                                break;
                                            case eType.List16:
                                                // List16 tail: 2 value bytes + 2 default bytes + the
                                                // same 64-byte bitmap = 68.
                                                if (SpecificDataService.Length - i < 68)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                tmp.value = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.defaultValue = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                List<ushort> possibleValue1 = new List<ushort>();
                                                // Same bitmap mapping as MulList; here the decoded
                                                // positions go to possibleValue.
                                                for (int k = 1; k <= 64; ++k)
                                                {
                                                    byte possible = SpecificDataService[i++];
                                                    byte tmsk = 0x01;
                                                    for (int l = 8; l > 0; --l)
                                                    {
                                                        if ((possible & tmsk) == tmsk)
                                                        {
                                                            possibleValue1.Add((ushort)((k * 8) - l));
                                                        }
                                                        tmsk = (byte)(tmsk * 2);
                                                    }
                                                }
                                                tmp.possibleValue = possibleValue1.ToArray();
                                                break;
                                            case eType.Num16:
                                                if (SpecificDataService.Length - i < 1)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                byte unitn = SpecificDataService[i++]; // size of the unit
                                                // After the unit text, 9 bytes must remain: dot (1),
                                                // then min, max, value and default (2 each). A
                                                // 3-byte unit therefore needs 12 bytes after the
                                                // unit-size byte.
                                                if (SpecificDataService.Length - i < unitn + 9)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                byte[] unit = new byte[unitn];
                                                System.Array.Copy(SpecificDataService, i, unit, 0, unitn);
                                                tmp.unit = Encoding.Default.GetString(unit);
                                                // The cursor advances past the unit text so that dot
                                                // is read from the byte right after it.
                                                i += unitn;

                                                tmp.dot = SpecificDataService[i++];
                                                tmp.min = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.max = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.value = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.defaultValue = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                break;
                                            case eType.Num32:
                                                if (SpecificDataService.Length - i < 1)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                unitn = SpecificDataService[i++]; // size of the unit
                                                // Num32 needs the unit plus 17 bytes: dot (1), then
                                                // four 4-byte fields (16).
                                                if (SpecificDataService.Length - i < unitn + 17)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                unit = new byte[unitn];
                                                System.Array.Copy(SpecificDataService, i, unit, 0, unitn);
                                                tmp.unit = Encoding.Default.GetString(unit);
                                                i += unitn;

                                                tmp.dot = SpecificDataService[i++];
                                                // Each 32-bit field is built from four bytes taken
                                                // in wire order by FromByteTo32.
                                                tmp.min = Utilities.FromByteTo32(SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.max = Utilities.FromByteTo32(SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.value = Utilities.FromByteTo32(SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.defaultValue = Utilities.FromByteTo32(SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++]);
                                                break;
                                            case eType.Register16:
                                                // Register16 has no unit or range, only 4 bytes:
                                                // value, then default.
                                                if (SpecificDataService.Length - i < 4)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                tmp.value = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                tmp.defaultValue = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                break;
                                            // An unknown type is marked Desc_InvPrm and uses no
                                            // tail bytes, so the next entry is read from right
                                            // after the 7-byte header.
                                            default:
                                                tmp.result = eGetParamDesc.Desc_InvPrm;
                                                break;
                                        }
                                    }
                                    result.tParamDesc[j] = tmp;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
