// Stand-in for the Modbus master library used by 016/020: Modbus TCP. Each request gets an MBAP
// header (transaction id, protocol 0, length, unit); the reply is read as 7 header bytes, then the
// rest; replies with another transaction id are skipped. A receive timeout of the caller's
// TcpClient becomes TimeoutException, any other socket failure or a closed link IOException.
using System;
using System.IO;
using System.Net.Sockets;

namespace SchneiderElectric.ModbusStack.IO
{
    internal class ModbusIpTransport : ModbusTransport
    {
        private const int MaxSkippedReplies = 16;
        private readonly TcpClient _tcpClient;
        private ushort _transactionId;

        public ModbusIpTransport(TcpClient tcpClient)
        {
            _tcpClient = tcpClient;
        }

        public override byte[] UnicastMessage(byte unit, byte[] pdu)
        {
            ushort transactionId = Write(unit, pdu);
            for (int skipped = 0; skipped <= MaxSkippedReplies; skipped++)
            {
                byte[] header = Read(7);
                int length = (header[4] << 8) | header[5];
                if (length < 2)
                {
                    throw new IOException("Invalid MBAP length " + length);
                }
                byte[] reply = Read(length - 1);
                if (((header[0] << 8) | header[1]) == transactionId)
                {
                    return reply;
                }
            }
            throw new IOException("No reply with transaction id " + transactionId);
        }

        public override void Send(byte unit, byte[] pdu)
        {
            Write(unit, pdu);
        }

        private ushort Write(byte unit, byte[] pdu)
        {
            ushort transactionId = ++_transactionId;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = unit;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            try
            {
                _tcpClient.Client.Send(frame);
            }
            catch (SocketException e)
            {
                throw Map(e);
            }
            return transactionId;
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n;
                try
                {
                    n = _tcpClient.Client.Receive(buffer, done, count - done, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    throw Map(e);
                }
                if (n == 0)
                {
                    throw new IOException("The connection was closed by the device.");
                }
                done += n;
            }
            return buffer;
        }

        private static Exception Map(SocketException e)
        {
            if (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
            {
                return new TimeoutException("No reply within the receive timeout.", e);
            }
            return new IOException(e.Message, e);
        }

        public override void Dispose()
        {
            // the caller owns the TcpClient and closes it
        }
    }
}
