// Stand-in for the serial (Modbus RTU) port of the maker's port library (CommunicationPorts), used
// by 022 and 017. OpenPort opens System.IO.Ports.SerialPort with PortName, BaudRate, DataBits,
// Parity ("Even", "Odd", "None" or "No parity") and StopBits ("One", "OnePointFive", "Two").
// WriteData appends the CRC-16 (low byte first) to "unit + PDU"; a reader thread collects bytes
// until 3.5 characters of silence, checks the CRC, drops it and raises onDataReceived with
// "unit + PDU". Frames with a wrong CRC are dropped. Mono cannot open a pseudo-terminal.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using CommunicationPorts.PortDefinition;

namespace CommunicationPorts.SerialPort
{
    public class SerialPortManager : ComPort
    {
        private System.IO.Ports.SerialPort port;
        private Thread readerThread;
        private int silenceMs;

        public string PortName { get; set; }

        public string BaudRate { get; set; }

        public string DataBits { get; set; }

        public string Parity { get; set; }

        public string StopBits { get; set; }

        public override bool OpenPort()
        {
            ClosePort();
            try
            {
                int baudRate = int.Parse(BaudRate);
                System.IO.Ports.SerialPort newPort = new System.IO.Ports.SerialPort(PortName, baudRate,
                    Parity == "No parity" ? System.IO.Ports.Parity.None : (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), Parity, true),
                    Math.Min(int.Parse(DataBits), 8),
                    (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), StopBits, true));
                // 3.5 characters of 11 bits end a frame; above 19200 baud the fixed 1.75 ms applies.
                silenceMs = baudRate > 19200 ? 2 : (int)Math.Ceiling(3.5 * 11 * 1000 / baudRate);
                newPort.ReadTimeout = silenceMs;
                newPort.Open();
                newPort.DiscardInBuffer();
                port = newPort;
                readerThread = new Thread(ReadFrames) { IsBackground = true, Name = "SerialPortManager reader" };
                readerThread.Start(newPort);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool ClosePort()
        {
            System.IO.Ports.SerialPort oldPort = port;
            port = null;
            try
            {
                if (oldPort != null)
                {
                    oldPort.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool WriteData(byte[] frame)
        {
            System.IO.Ports.SerialPort current = port;
            if (current == null || frame == null || frame.Length == 0)
            {
                return false;
            }
            byte[] adu = new byte[frame.Length + 2];
            frame.CopyTo(adu, 0);
            ushort crc = Crc16(adu, frame.Length);
            adu[frame.Length] = (byte)crc;
            adu[frame.Length + 1] = (byte)(crc >> 8);
            try
            {
                current.Write(adu, 0, adu.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ReadFrames(object state)
        {
            System.IO.Ports.SerialPort input = (System.IO.Ports.SerialPort)state;
            List<byte> received = new List<byte>();
            while (port == input)
            {
                try
                {
                    received.Add((byte)input.ReadByte());
                    continue;
                }
                catch (TimeoutException)
                {
                    // Silence: whatever was collected is one frame.
                }
                catch (Exception)
                {
                    return;
                }
                if (received.Count >= 4)
                {
                    byte[] adu = received.ToArray();
                    ushort crc = Crc16(adu, adu.Length - 2);
                    if (adu[adu.Length - 2] == (byte)crc && adu[adu.Length - 1] == (byte)(crc >> 8))
                    {
                        byte[] frame = new byte[adu.Length - 2];
                        Array.Copy(adu, frame, frame.Length);
                        RaiseDataReceived(frame);
                    }
                }
                received.Clear();
            }
        }

        private static ushort Crc16(byte[] data, int count)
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
    }
}
