/*
 * Writes new values to parameters addressed by 16-bit ADL numbers and turns the reply into one
 * status per parameter. Encode emits, for each dictionary entry, the ADL, a type byte and a value
 * whose width follows the type, then wraps the data with EncodeBasicFrame. Decode adopts the
 * device's response code for a WriteParam frame and reads the per-parameter statuses by position,
 * so they follow the request's enumeration order.
 */
using static DriveTransportServices.DriveServices_Definition;
using static DriveTransportServices.DriveTransportTypes;
using System.Collections.Generic;

namespace DriveTransportServices.Params_Access
{
    internal static class WriteParamsNonCons
    {
        /// <summary>
        /// Returns null for a null or empty map. One Num16 entry and one Num32 entry give 1 + 5 + 7
        /// = 13 bytes of specific data.
        /// </summary>
        internal static byte[] Encode(Dictionary<ushort, WriteParamArgs> paramsArgsList, BasicDriveService writeParamServiceDef)
        {
            if (paramsArgsList != null && paramsArgsList.Count > 0)
            {
                byte Number_ADL_Parameters = (byte)paramsArgsList.Count;
                writeParamServiceDef.ServiceId = eServiceId.WriteParam;
                DriveService DS = new DriveService { basicDataService = writeParamServiceDef };
                List<byte> specificData = new List<byte>();
                specificData.Add(Number_ADL_Parameters);
                foreach (var p in paramsArgsList)
                {
                    specificData.Add(Utilities.GetMostSignificantByte(p.Key));
                    specificData.Add(Utilities.GetLeastSignificantByte(p.Key));
                    // The type byte is written for every entry. Types not handled by the switch
                    // add no value bytes after it.
                    specificData.Add((byte)p.Value.type);
                    switch(p.Value.type)
                    {
                        case eType.List16:
                        case eType.Num16:
                        case eType.Register16:
                            // The 16-bit types send the value cast to ushort, as two bytes.
                            specificData.Add(Utilities.GetMostSignificantByte((ushort)p.Value.value));
                            specificData.Add(Utilities.GetLeastSignificantByte((ushort)p.Value.value));
                            break;
                        case eType.Num32:
                            // Num32 sends the upper 16 bits (value >> 16) first, then the lower 16
                            // bits from the ushort cast. For example, 0x12345678 is sent as 0x1234
                            // and then 0x5678.
                            ushort p1 = (ushort)(p.Value.value >> 16);
                            specificData.Add(Utilities.GetMostSignificantByte(p1));
                            specificData.Add(Utilities.GetLeastSignificantByte(p1));
                            ushort p2 = (ushort)p.Value.value;
                            specificData.Add(Utilities.GetMostSignificantByte(p2));
                            specificData.Add(Utilities.GetLeastSignificantByte(p2));
                            break;
                    }

                }
                DS.SpecificDataService = specificData.ToArray();
                DS.DataSize = (ushort)specificData.Count;
                return DriveServices_Definition.EncodeBasicFrame(DS);
            }
            return null;
        }

        internal static WriteParamsServiceResult Decode(byte[] svcResponse)
        {
            WriteParamsServiceResult result = new WriteParamsServiceResult { responseCode = eResponseCode.Resp_InvLng };
            // Responses of fewer than two bytes keep Resp_InvLng without being unwrapped.
            if (svcResponse != null && svcResponse.Length > 1)
            {
                DriveService DS = DecodeBasicFrame(svcResponse);
                if (DS.basicDataService.ServiceId == eServiceId.WriteParam)
                {
                    result.responseCode = DS.basicDataService.ResponseCode;
                    if (DS.basicDataService.ResponseCode == eResponseCode.Resp_OK)
                    {
                        byte[] SpecificDataService = DS.SpecificDataService;
                        if (SpecificDataService.Length >= 2)
                        {
                            int i = 0;
                            result.serviceResult = (eServiceResult)SpecificDataService[i++];

                            ushort nbr = SpecificDataService[i++];
                            // Statuses are read only for a non-zero count with a Svc_OK service
                            // result; otherwise paramsResult stays unset.
                            if (nbr > 0 && result.serviceResult == eServiceResult.Svc_OK)
                            {
                                // Each parameter answers with exactly one status byte, so nbr
                                // bytes must remain after the count.
                                if (SpecificDataService.Length - i < nbr)
                                {
                                    result.responseCode = eResponseCode.Resp_InvLng;
                                    return result;
                                }
                                result.paramsResult = new eReadWriteParam[nbr];
                                for (int j = 0; j < nbr; ++j)
                                {
                                    result.paramsResult[j] = (eReadWriteParam)SpecificDataService[i++];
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
