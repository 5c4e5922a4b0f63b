// Stand-in for a drive: the drive services carried in function code 51 (0x33).
// Request  33 svcId reqId(2) sessionId rData size(2) reserved data...
// Reply    33 svcId respCode sessionId rData size(2) reserved 0 data...
// Served: ReadObjects (4) and WriteObjects (5) on Objects (object 0x0301 / 0x0302: the IP
// settings of interface 1 / 2, 13 bytes: mode, address, mask, gateway), and ExecuteService (11)
// with service 4/3 (locate: counts in LocateCount). A service is added with one "case" line in
// DriveService; an unknown service gets response code 3 (invalid service id).
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public partial class DriveStandIn
    {
        public const ushort IpSettingsObject = 0x0300; // + interface 1 or 2

        private const byte RespOk = 0, RespInvLng = 1, RespInvSvcId = 3;
        private const byte ObjOk = 0, ObjInvalid = 3;
        private const byte StsOk = 1, StsNotExist = 6;

        private void InitObjects()
        {
            Objects[IpSettingsObject + 1] = new byte[] { 0, 127, 0, 0, 1, 255, 0, 0, 0, 0, 0, 0, 0 };
            Objects[IpSettingsObject + 2] = new byte[13];
        }

        /// <summary>FC 51: checks the header and dispatches on the service id, one line each.</summary>
        private byte[] DriveService(byte[] pdu)
        {
            if (pdu.Length < 9)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            byte[] data = pdu.Skip(9).ToArray();
            if (Word(pdu, 6) != data.Length)
            {
                return DriveServiceReply(pdu, RespInvLng, null);
            }
            switch (pdu[1])
            {
                case 4: return DriveServiceReply(pdu, RespOk, ReadObjects(data));
                case 5: return DriveServiceReply(pdu, RespOk, WriteObjects(data));
                case 11: return DriveServiceReply(pdu, RespOk, ExecuteService(data));
                default: return DriveServiceReply(pdu, RespInvSvcId, null);
            }
        }

        public static byte[] DriveServiceReply(byte[] request, byte responseCode, byte[] data)
        {
            data = data ?? new byte[0];
            var reply = new List<byte> { request[0], request[1], responseCode, request[4], request[5] };
            PutWord(reply, data.Length);
            reply.Add(0);
            reply.Add(0);
            reply.AddRange(data);
            return reply.ToArray();
        }

        /// <summary>count {schema idH idL} -> result count {status len(2) value | status 0 0}.</summary>
        private byte[] ReadObjects(byte[] data)
        {
            var reply = new List<byte> { 0, data[0] };
            for (int i = 0; i < data[0]; i++)
            {
                byte[] value;
                if (Objects.TryGetValue(Word(data, 2 + 3 * i), out value))
                {
                    reply.Add(ObjOk);
                    PutWord(reply, value.Length);
                    reply.AddRange(value);
                }
                else
                {
                    reply.AddRange(new byte[] { ObjInvalid, 0, 0 });
                }
            }
            return reply.ToArray();
        }

        /// <summary>count {schema id(2) len(2) value} -> result count {status}.</summary>
        private byte[] WriteObjects(byte[] data)
        {
            var reply = new List<byte> { 0, data[0] };
            int at = 1;
            for (int i = 0; i < data[0]; i++)
            {
                ushort id = Word(data, at + 1);
                int length = Word(data, at + 3);
                byte[] value = data.Skip(at + 5).Take(length).ToArray();
                at += 5 + length;
                if (Objects.ContainsKey(id) && value.Length == length)
                {
                    Objects[id] = value;
                    reply.Add(ObjOk);
                }
                else
                {
                    reply.Add(ObjInvalid);
                }
            }
            return reply.ToArray();
        }

        /// <summary>code sub len(2) section -> status result len(2) data.</summary>
        private byte[] ExecuteService(byte[] data)
        {
            if (data[0] == 4 && data[1] == 3)
            {
                LocateCount++;
                return new byte[] { StsOk, 0, 0, 0 };
            }
            return new byte[] { StsNotExist };
        }
    }
}
