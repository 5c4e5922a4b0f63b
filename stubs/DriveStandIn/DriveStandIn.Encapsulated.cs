// Stand-in for a drive: FC 43 (0x2B, encapsulated interface transport) by MEI type:
// 0x0E read device identification from Identification, 0x0F / 0x10 read / write the drive's
// clock. The clock keeps the time last written and runs on from it. On the wire the date is
// yy (2 digits), month, day (low 5 bits; the weekday sits in the top 3 bits), hour, minute,
// then the seconds times 60 as a big-endian word.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace StandIn
{
    public partial class DriveStandIn
    {
        private DateTime clockBase;
        private readonly Stopwatch clockRunning = new Stopwatch();

        /// <summary>The drive's clock now.</summary>
        public DateTime Clock
        {
            get { return clockBase.AddSeconds(Math.Floor(clockRunning.Elapsed.TotalSeconds)); }
        }

        public void SetClock(DateTime time)
        {
            clockBase = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            clockRunning.Restart();
        }

        private void InitIdentification()
        {
            Identification[0] = "DriveStandIn";          // VendorName
            Identification[1] = "STANDIN-DRIVE";         // ProductCode
            Identification[2] = "V1.0";                  // MajorMinorRevision
            Identification[4] = "Drive stand-in";        // ProductName
            Identification[5] = "Loopback drive";        // ModelName
        }

        /// <summary>FC 43: dispatch on the MEI type, one line each.</summary>
        private byte[] EncapsulatedInterface(byte[] pdu)
        {
            switch (pdu[1])
            {
                case 0x0E: return ReadDeviceIdentification(pdu);
                case 0x0F: return ReadClock(pdu);
                case 0x10: return WriteClock(pdu);
                default: return Exception(pdu[0], IllegalFunction);
            }
        }

        /// <summary>2B 0E code objectId -> 2B 0E code conformity more next count {id len value}.</summary>
        private byte[] ReadDeviceIdentification(byte[] pdu)
        {
            byte code = pdu[2], objectId = pdu[3];
            IEnumerable<KeyValuePair<byte, string>> objects;
            switch (code)
            {
                case 1: objects = Identification.Where(o => o.Key <= 2); break;
                case 2: objects = Identification.Where(o => o.Key <= 0x7F); break;
                case 3: objects = Identification; break;
                case 4:
                    if (!Identification.ContainsKey(objectId))
                    {
                        return Exception(pdu[0], IllegalDataAddress);
                    }
                    objects = Identification.Where(o => o.Key == objectId);
                    break;
                default: return Exception(pdu[0], IllegalDataValue);
            }
            if (code != 4 && objects.Any(o => o.Key == objectId))
            {
                // a stream starts at the object asked for, or at the first one when it is unknown
                objects = objects.Where(o => o.Key >= objectId);
            }
            var reply = new List<byte> { pdu[0], pdu[1], code, 0x83, 0, 0, 0 };
            var list = objects.ToList();
            foreach (var o in list)
            {
                byte[] value = Encoding.ASCII.GetBytes(o.Value);
                reply.Add(o.Key);
                reply.Add((byte)value.Length);
                reply.AddRange(value);
            }
            reply[6] = (byte)list.Count;
            return reply.ToArray();
        }

        /// <summary>2B 0F 00 -> 2B 0F 00 00 yy mo d h mi secondsx60 (word).</summary>
        private byte[] ReadClock(byte[] pdu)
        {
            DateTime now = Clock;
            var reply = new List<byte> { pdu[0], pdu[1], 0, 0, (byte)(now.Year % 100), (byte)now.Month,
                (byte)(((int)now.DayOfWeek << 5) | now.Day), (byte)now.Hour, (byte)now.Minute };
            PutWord(reply, now.Second * 60);
            return reply.ToArray();
        }

        /// <summary>2B 10 00 00 yy mo d h mi secondsx60 (word) -> echo.</summary>
        private byte[] WriteClock(byte[] pdu)
        {
            try
            {
                SetClock(new DateTime(2000 + pdu[4], pdu[5], pdu[6] & 31, pdu[7], pdu[8], Word(pdu, 9) / 60));
            }
            catch (ArgumentOutOfRangeException)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            return pdu.Take(11).ToArray();
        }
    }
}
