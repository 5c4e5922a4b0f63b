// Stand-in for a drive: the polling function code 105 (0x69). The PC polls with
// "105 0 <its answer to the previous request, if any>"; the drive records a non-empty answer in
// PollAnswers (and prints it) and replies "105 0 <the next request it holds for the PC, if any>".
// A request for the PC is a whole "unit + PDU" frame, e.g. F8 03 23 29 00 01; requests are held
// in PollRequests (given on the command line with -p <hex> or queued by a test).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace StandIn
{
    public partial class DriveStandIn
    {
        /// <summary>Requests for the PC, each sent once in the reply to a poll.</summary>
        public Queue<byte[]> PollRequests { get; } = new Queue<byte[]>();
        /// <summary>The PC's answers, as they came back on later polls.</summary>
        public List<byte[]> PollAnswers { get; } = new List<byte[]>();
        /// <summary>How many polls the PC sent.</summary>
        public int PollCount { get; private set; }

        /// <summary>105 0 answer... -> 105 0 request...</summary>
        private byte[] Poll(byte[] pdu)
        {
            PollCount++;
            if (pdu.Length > 2)
            {
                byte[] answer = pdu.Skip(2).ToArray();
                PollAnswers.Add(answer);
                Console.WriteLine("poll answer: " + BitConverter.ToString(answer));
            }
            byte[] request = PollRequests.Count > 0 ? PollRequests.Dequeue() : new byte[0];
            return new byte[] { pdu[0], pdu[1] }.Concat(request).ToArray();
        }

        /// <summary>"F8 03 23 29 00 01", "F8-03-..." or "F803232900 01" -> bytes.</summary>
        public static byte[] ParseHex(string text)
        {
            string digits = new string(text.Where(Uri.IsHexDigit).ToArray());
            return Enumerable.Range(0, digits.Length / 2)
                .Select(i => byte.Parse(digits.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture))
                .ToArray();
        }
    }
}
