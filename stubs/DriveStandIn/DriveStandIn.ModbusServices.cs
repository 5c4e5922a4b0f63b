// Stand-in for a drive: the Modbus services 017 (ModbusServices) uses besides registers and
// identification.
// FC 105 (0x69) polling, the channel on which the drive asks the PC: a poll "69 00 [answer]"
// carries the PC's answer ("unit + PDU") to the request the previous reply held; it is kept in
// AnswersFromPc. The reply "69 00 [request]" holds the next request of RequestsForPc ("unit +
// PDU", e.g. an FMP frame in FC 34: F8 22 01 <FMP frame>), or nothing when none waits.
// FC 0x44 keypad link: sub-code 0x09 (init) answers with the drive's keypad link settings
// (19200 baud, 8 data bits, even parity, one stop bit), 0x0A (keyboard init) and 0x0B (write
// keys, the keys kept in KeypadKeys) are acknowledged; any other sub-code gets the negative reply
// C4 01.
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public partial class DriveStandIn
    {
        /// <summary>Requests ("unit + PDU") the drive holds for the PC, handed out one per poll.</summary>
        public Queue<byte[]> RequestsForPc { get; } = new Queue<byte[]>();
        /// <summary>The PC's answers ("unit + PDU"), in the order its polls brought them.</summary>
        public List<byte[]> AnswersFromPc { get; } = new List<byte[]>();
        /// <summary>The keys the keypad link wrote (FC 0x44, sub-code 0x0B).</summary>
        public List<byte> KeypadKeys { get; } = new List<byte>();

        /// <summary>FC 105: 69 00 [answer] -> 69 00 [request].</summary>
        private byte[] Polling(byte[] pdu)
        {
            if (pdu.Length > 2)
            {
                AnswersFromPc.Add(pdu.Skip(2).ToArray());
            }
            var reply = new List<byte> { pdu[0], 0 };
            if (RequestsForPc.Count > 0)
            {
                reply.AddRange(RequestsForPc.Dequeue());
            }
            return reply.ToArray();
        }

        /// <summary>FC 0x44: 44 sub ... -> 44 sub [settings] | C4 01.</summary>
        private byte[] KeypadLink(byte[] pdu)
        {
            switch (pdu[1])
            {
                // sub-code, target, baud code (rate / 100, big-endian), data bits, parity (1 even),
                // stop bits (0 one), keypad id fields
                case 0x09: return new byte[] { pdu[0], 0x09, 0, 0, 192, 8, 1, 0, 0 };
                case 0x0A: return new byte[] { pdu[0], 0x0A };
                case 0x0B:
                    KeypadKeys.Add(pdu[2]);
                    return new byte[] { pdu[0], 0x0B };
                default: return new byte[] { (byte)(pdu[0] | 0x80), 0x01 };
            }
        }
    }
}
