// Stand-in for the Modbus master library used by 016/020: a transport carries "unit + PDU" to a
// device and returns the reply PDU (function code first). Subclasses frame it for TCP (MBAP),
// RTU (CRC-16) or ASCII (LRC).
using System;
using System.Linq;

namespace SchneiderElectric.ModbusStack.IO
{
    internal abstract class ModbusTransport : IDisposable
    {
        /// <summary>Sends the request and returns the reply PDU, or null when no reply is due (broadcast).</summary>
        public abstract byte[] UnicastMessage(byte unit, byte[] pdu);

        /// <summary>Sends the request without waiting for a reply.</summary>
        public abstract void Send(byte unit, byte[] pdu);

        public abstract void Dispose();

        internal static string Hex(byte[] data)
        {
            return data == null ? string.Empty : string.Join(" ", data.Select(b => b.ToString("X2")));
        }
    }
}
