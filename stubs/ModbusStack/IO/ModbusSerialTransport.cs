// Stand-in for the Modbus master library used by 016/020: the serial transports over a
// System.IO.Ports.SerialPort. The port's ReadTimeout bounds the wait for a reply
// (TimeoutException); a bad checksum or a reply from another unit give IOException. Unit 0 is a
// broadcast: nothing is read back.
using System;
using System.IO;
using System.IO.Ports;

namespace SchneiderElectric.ModbusStack.IO
{
    internal abstract class ModbusSerialTransport : ModbusTransport
    {
        protected readonly SerialPort Port;

        protected ModbusSerialTransport(SerialPort port)
        {
            Port = port;
        }

        public override byte[] UnicastMessage(byte unit, byte[] pdu)
        {
            Send(unit, pdu);
            if (unit == 0)
            {
                return null;
            }
            byte[] reply = ReadFrame();
            if (reply[0] != unit)
            {
                throw new IOException(string.Format("Reply from unit {0} instead of {1}", reply[0], unit));
            }
            byte[] rsp = new byte[reply.Length - 1];
            Array.Copy(reply, 1, rsp, 0, rsp.Length);
            return rsp;
        }

        public override void Send(byte unit, byte[] pdu)
        {
            byte[] adu = new byte[pdu.Length + 1];
            adu[0] = unit;
            Array.Copy(pdu, 0, adu, 1, pdu.Length);
            Port.DiscardInBuffer();
            byte[] frame = Frame(adu);
            Port.Write(frame, 0, frame.Length);
        }

        /// <summary>Frames "unit + PDU" for the line.</summary>
        protected abstract byte[] Frame(byte[] adu);

        /// <summary>Reads one reply and returns its checked "unit + PDU".</summary>
        protected abstract byte[] ReadFrame();

        public override void Dispose()
        {
            // the caller owns the port and closes it
        }
    }

    /// <summary>
    /// Modbus RTU: unit + PDU + CRC-16 (start 0xFFFF, reflected polynomial 0xA001), low byte
    /// first. The reply length follows from the function code; a frame of unknown length (a
    /// private code or an unknown MEI) ends with the line's silence.
    /// </summary>
    internal class ModbusRtuTransport : ModbusSerialTransport
    {
        private const int SilenceMs = 50;

        public ModbusRtuTransport(SerialPort port)
            : base(port)
        {
        }

        public static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        protected override byte[] Frame(byte[] adu)
        {
            byte[] frame = new byte[adu.Length + 2];
            Array.Copy(adu, frame, adu.Length);
            ushort crc = Crc16(adu, adu.Length);
            frame[adu.Length] = (byte)crc;
            frame[adu.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        protected override byte[] ReadFrame()
        {
            var frame = new MemoryStream();
            Read(frame, 2);
            byte[] head = frame.ToArray();
            byte fc = head[1];
            if ((fc & 0x80) != 0)
            {
                Read(frame, 3);
            }
            else
            {
                switch (fc)
                {
                    case 1: case 2: case 3: case 4: case 12: case 17: case 20: case 21: case 23:
                        Read(frame, Read(frame, 1)[0] + 2);
                        break;
                    case 5: case 6: case 8: case 11: case 15: case 16:
                        Read(frame, 6);
                        break;
                    case 7:
                        Read(frame, 3);
                        break;
                    case 22:
                        Read(frame, 8);
                        break;
                    case 24:
                        byte[] count = Read(frame, 2);
                        Read(frame, ((count[0] << 8) | count[1]) + 2);
                        break;
                    case 43:
                        if (Read(frame, 1)[0] == 14)
                        {
                            // code, conformity, more follows, next id, number of objects
                            byte objects = Read(frame, 5)[4];
                            for (int i = 0; i < objects; i++)
                            {
                                Read(frame, Read(frame, 2)[1]);
                            }
                            Read(frame, 2);
                        }
                        else
                        {
                            ReadUntilSilence(frame);
                        }
                        break;
                    default:
                        ReadUntilSilence(frame);
                        break;
                }
            }
            byte[] bytes = frame.ToArray();
            if (bytes.Length < 4)
            {
                throw new IOException("RTU frame too short");
            }
            ushort crc = Crc16(bytes, bytes.Length - 2);
            if (bytes[bytes.Length - 2] != (byte)crc || bytes[bytes.Length - 1] != (byte)(crc >> 8))
            {
                throw new IOException("RTU CRC error");
            }
            byte[] adu = new byte[bytes.Length - 2];
            Array.Copy(bytes, adu, adu.Length);
            return adu;
        }

        /// <summary>Reads count bytes (within the port's ReadTimeout), appends them to frame and returns them.</summary>
        private byte[] Read(MemoryStream frame, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                done += Port.Read(buffer, done, count - done);
            }
            frame.Write(buffer, 0, count);
            return buffer;
        }

        private void ReadUntilSilence(MemoryStream frame)
        {
            int timeout = Port.ReadTimeout;
            Port.ReadTimeout = SilenceMs;
            try
            {
                while (true)
                {
                    frame.WriteByte((byte)Port.ReadByte());
                }
            }
            catch (TimeoutException)
            {
                // the silence ends the frame
            }
            finally
            {
                Port.ReadTimeout = timeout;
            }
        }
    }

    /// <summary>
    /// Modbus ASCII: ':' + hex(unit + PDU + LRC) + CR LF; the LRC is the two's complement of the
    /// byte sum.
    /// </summary>
    internal class ModbusAsciiTransport : ModbusSerialTransport
    {
        public ModbusAsciiTransport(SerialPort port)
            : base(port)
        {
        }

        public static byte Lrc(byte[] data, int count)
        {
            byte sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += data[i];
            }
            return (byte)-sum;
        }

        protected override byte[] Frame(byte[] adu)
        {
            var text = new System.Text.StringBuilder(":");
            foreach (byte b in adu)
            {
                text.Append(b.ToString("X2"));
            }
            text.Append(Lrc(adu, adu.Length).ToString("X2")).Append("\r\n");
            return System.Text.Encoding.ASCII.GetBytes(text.ToString());
        }

        protected override byte[] ReadFrame()
        {
            string line = Port.ReadTo("\n").Trim();
            if (!line.StartsWith(":") || line.Length < 7 || line.Length % 2 == 0)
            {
                throw new IOException("Invalid ASCII frame");
            }
            byte[] bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
            }
            if (Lrc(bytes, bytes.Length - 1) != bytes[bytes.Length - 1])
            {
                throw new IOException("ASCII LRC error");
            }
            byte[] adu = new byte[bytes.Length - 1];
            Array.Copy(bytes, adu, adu.Length);
            return adu;
        }
    }
}
