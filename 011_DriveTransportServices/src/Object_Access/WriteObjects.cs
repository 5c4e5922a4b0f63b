/*
 * Builds a write-objects request from a map of object ids to raw value bytes and turns the
 * response into one status per object. Encode writes a count byte and, for each entry in
 * dictionary enumeration order, a schema byte, the id, a two-byte length and the value bytes, then
 * calls EncodeBasicFrame. Decode adopts the device's response code for a WriteObjects frame and
 * reads the statuses by position, so they line up with the order the request used.
 */
using static DriveTransportServices.DriveServices_Definition;
using static DriveTransportServices.DriveTransportTypes;
using System.Collections.Generic;

namespace DriveTransportServices.Object_Access
{
    public static class WriteObjects
    {
        /// <summary>
        /// Outcome of writing one object, filled from a single status byte of the response.
        /// </summary>
        public struct WriteObjectResult
        {
            public eReadWriteObj result;
        }

        private const byte Addressing_Schema_ObjectID = 0x00;

        /// <summary>
        /// Returns null for a null map. A null value array throws as soon as its Length is read.
        /// </summary>
        internal static byte[] Encode(Dictionary<ushort, byte[]> objectList, BasicDriveService writeObjectServiceDef)
        {
            if (objectList != null)
            {
                byte Number_Of_Objects = (byte)objectList.Count;
                // ServiceId is overwritten so the frame always carries WriteObjects, whatever the
                // caller set.
                writeObjectServiceDef.ServiceId = eServiceId.WriteObjects;
                DriveService writeObject = new DriveService { basicDataService = writeObjectServiceDef };
                List<byte> specificData = new List<byte>();
                specificData.Add(Number_Of_Objects);
                // Each entry takes 5 bytes plus its value: schema 0x00, two id bytes, two length
                // bytes, then the value. One object with a 3-byte value gives 1 + 5 + 3 = 9 bytes
                // of specific data.
                foreach (var o in objectList)
                {
                    ushort len = (ushort)o.Value.Length;
                    specificData.Add(Addressing_Schema_ObjectID);
                    specificData.Add(Utilities.GetMostSignificantByte(o.Key));
                    specificData.Add(Utilities.GetLeastSignificantByte(o.Key));
                    specificData.Add(Utilities.GetMostSignificantByte(len));
                    specificData.Add(Utilities.GetLeastSignificantByte(len));
                    specificData.AddRange(o.Value);
                }
                writeObject.SpecificDataService = specificData.ToArray();
                writeObject.DataSize = (ushort)specificData.Count;
                return DriveServices_Definition.EncodeBasicFrame(writeObject);
            }
            return null;
        }
        internal static WriteObjectServiceResult Decode(byte[] response)
        {
            WriteObjectServiceResult result = new WriteObjectServiceResult { responseCode = eResponseCode.Resp_InvLng };
            if (response != null)
            {
                DriveService writeObject = DecodeBasicFrame(response);
                if (writeObject.basicDataService.ServiceId == eServiceId.WriteObjects)
                {
                    result.responseCode = writeObject.basicDataService.ResponseCode;
                    if (writeObject.basicDataService.ResponseCode == eResponseCode.Resp_OK)
                    {
                        byte[] SpecificDataService = writeObject.SpecificDataService;
                        if (SpecificDataService.Length >= 2)
                        {
                            int i = 0;
                            result.serviceResult = (eServiceResult)SpecificDataService[i++];
                            // The count byte is read only when the service result is Svc_OK;
                            // otherwise objectResults stays unset.
                            if (result.serviceResult == eServiceResult.Svc_OK)
                            {
                                ushort nbr = SpecificDataService[i++];
                                // Each object answers with exactly one status byte, so nbr bytes
                                // must remain. A count of 0 passes this check and yields an empty
                                // array.
                                if (SpecificDataService.Length - i < nbr)
                                {
                                    result.responseCode = eResponseCode.Resp_InvLng;
                                    return result;
                                }
                                result.objectResults = new WriteObjectResult[nbr];
                                for (int j = 0; j < nbr; ++j)
                                {
                                    result.objectResults[j].result = (eReadWriteObj)SpecificDataService[i++];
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
