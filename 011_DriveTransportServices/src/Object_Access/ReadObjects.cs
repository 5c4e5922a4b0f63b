/*
 * Builds a read-objects request frame from a list of object ids and turns the matching response
 * into one result per object. Encode writes a count byte and, for each id, a schema byte and two
 * id bytes, then hands the DriveService to EncodeBasicFrame. Decode unwraps the frame with
 * DecodeBasicFrame and walks the service-specific bytes with a single cursor, checking the
 * remaining length before it reads each status byte, length and value. A detected shortfall
 * returns early with Resp_InvLng.
 */
using static DriveTransportServices.DriveServices_Definition;
using static DriveTransportServices.DriveTransportTypes;
using System.Collections.Generic;

namespace DriveTransportServices.Object_Access
{
    public static class ReadObjects
    {
        private const byte Addressing_Schema_ObjectID = 0x00;

        /// <summary>
        /// Returns null when the id list is null; an empty array still yields a frame whose
        /// specific data is only the count byte 0.
        /// </summary>
        internal static byte[] Encode(ushort[] objectIdList, BasicDriveService readObjectServiceDef)
        {
            if (objectIdList != null)
            {
                byte Number_Of_Objects = (byte)objectIdList.Length;
                readObjectServiceDef.ServiceId = eServiceId.ReadObjects;
                DriveService readObject = new DriveService { basicDataService = readObjectServiceDef };
                List<byte> specificData = new List<byte>();
                specificData.Add(Number_Of_Objects);
                // Each id takes three bytes: the schema byte 0x00, then the GetMostSignificantByte
                // and GetLeastSignificantByte of the id. Two ids give 1 + 2 * 3 = 7 bytes of
                // specific data.
                foreach (var o in objectIdList)
                {
                    specificData.Add(Addressing_Schema_ObjectID);
                    specificData.Add(Utilities.GetMostSignificantByte(o));
                    specificData.Add(Utilities.GetLeastSignificantByte(o));
                }
                readObject.SpecificDataService = specificData.ToArray();
                readObject.DataSize = (ushort)specificData.Count;
                return DriveServices_Definition.EncodeBasicFrame(readObject);
            }
            return null;
        }
        internal static ReadObjectServiceResult Decode(byte[] response)
        {
            // Starting at Resp_InvLng means a null response, or a frame carrying another service
            // id, is reported as Resp_InvLng.
            ReadObjectServiceResult result = new ReadObjectServiceResult { responseCode = eResponseCode.Resp_InvLng };
            if (response != null)
            {
                DriveService readObject = DecodeBasicFrame(response);
                if (readObject.basicDataService.ServiceId == eServiceId.ReadObjects)
                {
                    result.responseCode = readObject.basicDataService.ResponseCode;
                    if (readObject.basicDataService.ResponseCode == eResponseCode.Resp_OK)
                    {
                        byte[] SpecificDataService = readObject.SpecificDataService;
                        // The service-result byte and the object count must both be present. With
                        // fewer bytes, the device's response code is kept, but serviceResult and
                        // objectResults stay at their defaults.
                        if (SpecificDataService.Length >= 2)
                        {
                            int i = 0;
                            result.serviceResult = (eServiceResult)SpecificDataService[i++];

                            ushort nbr = SpecificDataService[i++];
                            if (nbr > 0 && result.serviceResult == eServiceResult.Svc_OK)
                            {
                                result.objectResults = new ReadObjectResult[nbr];
                                for (int j = 0; j < nbr; ++j)
                                {
                                    // A status byte must remain for this object. If the count is
                                    // larger than the entries present, the method stops here with
                                    // Resp_InvLng, and objects already read are kept.
                                    if (i >= SpecificDataService.Length)
                                    {
                                        result.responseCode = eResponseCode.Resp_InvLng;
                                        return result;
                                    }
                                    result.objectResults[j].result = (eReadWriteObj)SpecificDataService[i++];

                                    // An OK object is followed by a two-byte length and that many
                                    // value bytes. For example, a status byte, length bytes giving
                                    // 3 and then 3 value bytes use 6 bytes in all.
                                    if (result.objectResults[j].result == eReadWriteObj.Obj_OK)
                                    {
                                        if (SpecificDataService.Length - i < 2)
                                        {
                                            result.responseCode = eResponseCode.Resp_InvLng;
                                            return result;
                                        }
                                        result.objectResults[j].length = Utilities.FromByteTo16(SpecificDataService[i++], SpecificDataService[i++]);
                                        if (SpecificDataService.Length - i < result.objectResults[j].length)
                                        {
                                            result.responseCode = eResponseCode.Resp_InvLng;
                                            return result;
                                        }
                                        result.objectResults[j].value = new byte[result.objectResults[j].length];
                                        System.Array.Copy(SpecificDataService, i, result.objectResults[j].value, 0, result.objectResults[j].length);
                                        i += result.objectResults[j].length;
                                    }
                                    else
                                    {
                                        // A non-OK status is followed by two bytes, which the
                                        // cursor steps over without reading them.
                                        i += 2;
                                    }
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
