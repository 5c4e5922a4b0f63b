// Stand-in for a drive: the private function code 0x53 (83) that reports the security flag.
// The reply echoes the request data and adds one byte, 1 when SecurityEnabled, else 0.
using System.Linq;

namespace StandIn
{
    public partial class DriveStandIn
    {
        /// <summary>53 data... -> 53 data... flag.</summary>
        private byte[] CheckSecurity(byte[] pdu)
        {
            return pdu.Concat(new[] { (byte)(SecurityEnabled ? 1 : 0) }).ToArray();
        }
    }
}
