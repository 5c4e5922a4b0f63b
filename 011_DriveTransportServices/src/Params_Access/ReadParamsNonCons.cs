/*
 * Reads the current values of parameters addressed by 16-bit ADL numbers. Encode sends a count
 * byte followed by two bytes per ADL. Decode walks the response with one cursor. Each parameter
 * begins with a byte holding its result and type, and an OK result is followed by a value whose
 * width depends on the type. The method checks that width is available before reading it and
 * returns Resp_InvLng early on a shortfall.
 */
using static DriveTransportServices.DriveServices_Definition;
using static DriveTransportServices.DriveTransportTypes;
using System.Collections.Generic;

namespace DriveTransportServices.Params_Access
{
    internal class ReadParamsNonCons
    {
        /// <summary>
        /// Returns null for a null or empty list, so no frame is ever sent with a zero count. Three
        /// ADLs give 1 + 3 * 2 = 7 bytes of specific data.
        /// </summary>
        internal static byte[] Encode(ushort[] paramsAdlList, BasicDriveService readParamServiceDef)
        {
            if (paramsAdlList != null && paramsAdlList.Length > 0)
            {
                byte Number_ADL_Parameters = (byte)paramsAdlList.Length;

                // ServiceId is overwritten so the frame always carries ReadParam.
                readParamServiceDef.ServiceId = eServiceId.ReadParam;
                DriveService ReadParams_NonCons = new DriveService { basicDataService = readParamServiceDef };
                List<byte> specificData = new List<byte>();
                specificData.Add(Number_ADL_Parameters);
                foreach (var p in paramsAdlList)
                {
                    specificData.Add(Utilities.GetMostSignificantByte(p));
                    specificData.Add(Utilities.GetLeastSignificantByte(p));
                }
                ReadParams_NonCons.SpecificDataService = specificData.ToArray();
                ReadParams_NonCons.DataSize = (ushort)specificData.Count;
                return DriveServices_Definition.EncodeBasicFrame(ReadParams_NonCons);
            }
            return null;
        }

        internal static ReadParamsServiceResult Decode(byte[] svcResponse)
        {
            ReadParamsServiceResult result = new ReadParamsServiceResult { responseCode = eResponseCode.Resp_InvLng };
            // Responses of fewer than two bytes are rejected before unwrapping and keep
            // Resp_InvLng.
            if (svcResponse != null && svcResponse.Length > 1)
            {
                DriveService ReadParams_NonCons = DecodeBasicFrame(svcResponse);
                if (ReadParams_NonCons.basicDataService.ServiceId == eServiceId.ReadParam)
                {
                    result.responseCode = ReadParams_NonCons.basicDataService.ResponseCode;
                    if (ReadParams_NonCons.basicDataService.ResponseCode == eResponseCode.Resp_OK)
                    {
                        byte[] SpecificDataService = ReadParams_NonCons.SpecificDataService;
                        // The service result and the count must both be present; otherwise only
                        // the device's response code is reported.
                        if (SpecificDataService.Length >= 2)
                        {
                            int i = 0;
                            result.serviceResult = (eServiceResult)SpecificDataService[i++];

                            ushort nbr = SpecificDataService[i++];
                            // Entries are parsed only for a non-zero count with a Svc_OK service
                            // result; otherwise paramsResult stays unset.
                            if (nbr > 0 && result.serviceResult == eServiceResult.Svc_OK)
                            {
                                result.paramsResult = new ReadParamResult[nbr];
                                for (int j = 0; j < nbr; ++j)
                                {
                                    // The entry is copied out, filled in and written back at the
                                    // end of the iteration, including when its result is not OK.
                                    ReadParamResult res = result.paramsResult[j];

                                    if (SpecificDataService.Length - i < 1)
                                    {
                                        result.responseCode = eResponseCode.Resp_InvLng;
                                        return result;
                                    }
                                    // High nibble is the result and low nibble is the type. For
                                    // example, 0x13 gives result 1 with type 3, and 0x03 gives
                                    // result 0 with type 3.
                                    byte rt = SpecificDataService[i++];
                                    res.result = (eReadWriteParam)((rt & 0xF0) >> 4);
                                    res.type = (eType)(rt & 0x0F);
                                    // Only an OK result carries a value; any other result uses
                                    // just this byte.
                                    if (res.result == eReadWriteParam.Param_OK)
                                    {

                                        // Value width by type: the three 16-bit types use 2 bytes,
                                        // Num32 uses 4 and MulList uses a 64-byte bitmap.
                                        switch (res.type)
                                        {
                                            case eType.List16:
                                            case eType.Num16:
                                            case eType.Register16:
                                                if (SpecificDataService.Length - i < 2)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                res.value = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                                break;
                                            case eType.Num32:
                                                if (SpecificDataService.Length - i < 4)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                res.value = Utilities.FromByteTo32(SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++], SpecificDataService[i++]);
                                                break;
                                            case eType.MulList:
                                                if (SpecificDataService.Length - i < 64)
                                                {
                                                    result.responseCode = eResponseCode.Resp_InvLng;
                                                    return result;
                                                }
                                                List<ushort> bitFlag = new List<ushort>();
                                                // Byte k (counted from 1) maps bit b (0 = lowest) to
                                                // position (k - 1) * 8 + b, for 512 positions in
                                                // all. A first byte of 0x05 yields 0 and 2, and a
                                                // second byte of 0x01 yields 8.
                                                for (int k = 1; k <= 64; ++k)
                                                {
                                                    byte param1 = SpecificDataService[i++];
                                                    byte tmsk = 0x01;
                                                    for (int l = 8; l > 0; --l)
                                                    {
                                                        if ((param1 & tmsk) == tmsk)
                                                        {
                                                            bitFlag.Add((ushort)((k * 8) - l));
                                                        }
                                                        tmsk = (byte)(tmsk * 2);
                                                    }
                                                }
                                                // For MulList, value holds the set positions as a
                                                // ushort array rather than a single number.
                                                res.value = bitFlag.ToArray();
                                                break;
                                            // An unknown type turns the result into InvParam and
                                            // uses no value bytes.
                                            default:
                                                res.result = eReadWriteParam.InvParam;
                                                break;
                                        }
                                    }
                                    result.paramsResult[j] = res;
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
