// Stand-in for a drive: the keypad link, function code 0x44 (used by 017's Keypad requests).
// Sub-code 0x09 (init) answers with the drive's keypad link settings (19200 baud, 8 data bits,
// even parity, one stop bit), 0x0A (keyboard init) and 0x0B (write keys, the keys kept in
// KeypadKeys) are acknowledged; any other sub-code gets the negative reply C4 01.
using System.Collections.Generic;

namespace StandIn
{
    public partial class DriveStandIn
    {
        /// <summary>The keys the keypad link wrote (FC 0x44, sub-code 0x0B).</summary>
        public List<byte> KeypadKeys { get; } = new List<byte>();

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
                default: return Exception(pdu[0], IllegalFunction);
            }
        }
    }
}
