// Stand-in for a drive: the register and coil function codes (1-6, 15, 16, 22, 23) on the
// drive's Registers and Coils tables. FC 4 reads the holding registers, FC 2 the coils.
using System.Collections.Generic;

namespace StandIn
{
    public partial class DriveStandIn
    {
        /// <summary>FC 1 / 2: fc adr n -> fc bytecount bits (low bit first).</summary>
        private byte[] ReadBits(byte[] pdu)
        {
            int adr = Word(pdu, 1), n = Word(pdu, 3);
            if (n < 1 || n > 2000)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            if (adr + n > Coils.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            byte[] reply = new byte[2 + (n + 7) / 8];
            reply[0] = pdu[0];
            reply[1] = (byte)((n + 7) / 8);
            for (int i = 0; i < n; i++)
            {
                if (Coils[adr + i])
                {
                    reply[2 + i / 8] |= (byte)(1 << (i % 8));
                }
            }
            return reply;
        }

        /// <summary>FC 3 / 4: fc adr n -> fc bytecount words.</summary>
        private byte[] ReadRegisters(byte[] pdu)
        {
            int adr = Word(pdu, 1), n = Word(pdu, 3);
            if (n < 1 || n > 125)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            if (adr + n > Registers.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            var reply = new List<byte> { pdu[0], (byte)(2 * n) };
            for (int i = 0; i < n; i++)
            {
                PutWord(reply, Registers[adr + i]);
            }
            return reply.ToArray();
        }

        /// <summary>FC 5: fc adr FF00|0000 -> echo.</summary>
        private byte[] WriteSingleCoil(byte[] pdu)
        {
            int adr = Word(pdu, 1), value = Word(pdu, 3);
            if (value != 0xFF00 && value != 0)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            if (adr >= Coils.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            Coils[adr] = value == 0xFF00;
            return pdu;
        }

        /// <summary>FC 6: fc adr value -> echo.</summary>
        private byte[] WriteSingleRegister(byte[] pdu)
        {
            int adr = Word(pdu, 1);
            if (adr >= Registers.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            Registers[adr] = Word(pdu, 3);
            return pdu;
        }

        /// <summary>FC 15: fc adr n bytecount bits -> fc adr n.</summary>
        private byte[] WriteMultipleCoils(byte[] pdu)
        {
            int adr = Word(pdu, 1), n = Word(pdu, 3);
            // Any count from 1 up passes here and the byte count at pdu[5] is never compared with
            // n, unlike Modbus, where FC 15 allows at most 1968 coils and a mismatched byte count
            // gets exception 03.
            if (n < 1 || pdu.Length < 6 + (n + 7) / 8)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            if (adr + n > Coils.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            for (int i = 0; i < n; i++)
            {
                Coils[adr + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
            }
            return new byte[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };
        }

        /// <summary>FC 16: fc adr n bytecount words -> fc adr n.</summary>
        private byte[] WriteMultipleRegisters(byte[] pdu)
        {
            int adr = Word(pdu, 1), n = Word(pdu, 3);
            // Any count from 1 up passes here and the byte count at pdu[5] goes unchecked, unlike
            // Modbus, where FC 16 allows at most 123 registers and the byte count must equal 2 ×
            // n.
            if (n < 1 || pdu.Length < 6 + 2 * n)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            if (adr + n > Registers.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            for (int i = 0; i < n; i++)
            {
                Registers[adr + i] = Word(pdu, 6 + 2 * i);
            }
            return new byte[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };
        }

        /// <summary>FC 22: fc adr and or -> echo; register = (register AND and) OR (or AND NOT and).</summary>
        private byte[] MaskWriteRegister(byte[] pdu)
        {
            int adr = Word(pdu, 1);
            if (adr >= Registers.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            int and = Word(pdu, 3), or = Word(pdu, 5);
            Registers[adr] = (ushort)((Registers[adr] & and) | (or & ~and));
            return pdu;
        }

        /// <summary>FC 23: fc rdAdr rdN wrAdr wrN bytecount words -> fc bytecount words (write first, then read).</summary>
        private byte[] ReadWriteMultipleRegisters(byte[] pdu)
        {
            int rdAdr = Word(pdu, 1), rdN = Word(pdu, 3), wrAdr = Word(pdu, 5), wrN = Word(pdu, 7);
            // The write count has no upper limit and the byte count at pdu[9] goes unchecked,
            // unlike Modbus, where FC 23 allows at most 121 registers to be written.
            if (rdN < 1 || rdN > 125 || wrN < 1 || pdu.Length < 10 + 2 * wrN)
            {
                return Exception(pdu[0], IllegalDataValue);
            }
            if (rdAdr + rdN > Registers.Length || wrAdr + wrN > Registers.Length)
            {
                return Exception(pdu[0], IllegalDataAddress);
            }
            for (int i = 0; i < wrN; i++)
            {
                Registers[wrAdr + i] = Word(pdu, 10 + 2 * i);
            }
            var reply = new List<byte> { pdu[0], (byte)(2 * rdN) };
            for (int i = 0; i < rdN; i++)
            {
                PutWord(reply, Registers[rdAdr + i]);
            }
            return reply.ToArray();
        }
    }
}
