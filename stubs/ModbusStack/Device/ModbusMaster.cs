// Stand-in for the Modbus master library used by 016/020: the Modbus master. Each typed call
// builds the request PDU, exchanges it through the transport (TCP, RTU or ASCII) and decodes the
// reply. An exception reply (function code | 0x80) raises SlaveException; a reply with another
// function code raises IOException. The raw calls return the reply PDU as it came.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SchneiderElectric.ModbusStack.Data;
using SchneiderElectric.ModbusStack.IO;
using SchneiderElectric.ModbusStack.Message;
using SchneiderElectric.ModbusStack.Utility;

namespace SchneiderElectric.ModbusStack.Device
{
    /// <summary>
    /// Requests are packed by Pdu as the function code followed by each argument as two big-endian
    /// bytes, so ReadHoldingRegisters(1, 100, 2) sends 03 00 64 00 02. Replies are read back with
    /// Word and Words at fixed offsets, such as register data from offset 2, after the function
    /// code and byte count. Every exchange passes through Exchange, which logs the request, the
    /// reply or the failure, building each message only when a logger is set and that level is
    /// enabled. ReadDeviceIdentification takes no unit argument and uses the address stored by
    /// SetSlaveAddress, which is 0 until that is called.
    /// </summary>
    public abstract class ModbusMaster : IDisposable
    {
        private readonly ModbusTransport _transport;
        private readonly IModbusLogger _logger;
        private byte _slaveAddress;

        internal ModbusMaster(ModbusTransport transport, IModbusLogger logger)
        {
            _transport = transport;
            _logger = logger;
        }

        /// <summary>The unit ReadDeviceIdentification talks to.</summary>
        public void SetSlaveAddress(byte slaveAddress)
        {
            _slaveAddress = slaveAddress;
        }

        public bool[] ReadCoils(byte slave, ushort start, ushort count)
        {
            return ReadBits(slave, 1, start, count);
        }

        public bool[] ReadInputs(byte slave, ushort start, ushort count)
        {
            return ReadBits(slave, 2, start, count);
        }

        public ushort[] ReadHoldingRegisters(byte slave, ushort start, ushort count)
        {
            return Words(Execute(slave, Pdu(3, start, count)), 2, count);
        }

        public ushort[] ReadInputRegisters(byte slave, ushort start, ushort count)
        {
            return Words(Execute(slave, Pdu(4, start, count)), 2, count);
        }

        public void WriteSingleCoil(byte slave, ushort address, bool value)
        {
            Execute(slave, Pdu(5, address, value ? 0xFF00 : 0));
        }

        public void WriteSingleRegister(byte slave, ushort address, ushort value)
        {
            Execute(slave, Pdu(6, address, value));
        }

        public byte ReadExceptionStatus(byte slave)
        {
            return Execute(slave, new byte[] { 7 })[1];
        }

        public ushort[] Diagnostics(byte slave, ushort subFunction, ushort[] data)
        {
            byte[] rsp = Execute(slave, Pdu(8, new[] { (int)subFunction }.Concat((data ?? new ushort[0]).Select(v => (int)v)).ToArray()));
            return Words(rsp, 3, (rsp.Length - 3) / 2);
        }

        /// <summary>FC 11: status then event count, 4 bytes big-endian.</summary>
        public byte[] GetCommEventCounter(byte slave)
        {
            return Execute(slave, new byte[] { 11 }).Skip(1).Take(4).ToArray();
        }

        public GetCommEventLogResponse GetCommEventLog(byte slave)
        {
            byte[] rsp = Execute(slave, new byte[] { 12 });
            return new GetCommEventLogResponse
            {
                Status = Word(rsp, 2),
                EventCount = Word(rsp, 4),
                MessageCount = Word(rsp, 6),
                Events = rsp.Skip(8).Take(rsp[1] - 6).ToArray()
            };
        }

        public void WriteMultipleCoils(byte slave, ushort start, bool[] data)
        {
            byte[] bits = new byte[(data.Length + 7) / 8];
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i])
                {
                    bits[i / 8] |= (byte)(1 << (i % 8));
                }
            }
            Execute(slave, Pdu(15, start, data.Length).Concat(new[] { (byte)bits.Length }).Concat(bits).ToArray());
        }

        public void WriteMultipleRegisters(byte slave, ushort start, ushort[] data)
        {
            Execute(slave, Pdu(16, start, data.Length).Concat(new[] { (byte)(2 * data.Length) }).Concat(Bytes(data)).ToArray());
        }

        public MaskWriteRegisterResponse MaskWriteRegister(byte slave, ushort address, ushort andMask, ushort orMask)
        {
            byte[] rsp = Execute(slave, Pdu(22, address, andMask, orMask));
            return new MaskWriteRegisterResponse { StartAddress = Word(rsp, 1), AndMask = Word(rsp, 3), OrMask = Word(rsp, 5) };
        }

        public ushort[] ReadWriteMultipleRegisters(byte slave, ushort readStart, ushort readCount, ushort writeStart, ushort[] writeData)
        {
            byte[] pdu = Pdu(23, readStart, readCount, writeStart, writeData.Length)
                .Concat(new[] { (byte)(2 * writeData.Length) }).Concat(Bytes(writeData)).ToArray();
            return Words(Execute(slave, pdu), 2, readCount);
        }

        public ReportServerIdResponse ReportServerId(byte slave)
        {
            byte[] rsp = Execute(slave, new byte[] { 17 });
            return new ReportServerIdResponse { Data = rsp.Skip(2).Take(rsp[1]).ToArray() };
        }

        public ushort[] ReadFifoQueue(byte slave, ushort fifoPointer)
        {
            byte[] rsp = Execute(slave, Pdu(24, fifoPointer));
            return Words(rsp, 5, Word(rsp, 3));
        }

        /// <summary>FC 43 / MEI 14 to the unit set by SetSlaveAddress; a reply in parts is followed to its end.</summary>
        public ReadDeviceIdentificationResponse ReadDeviceIdentification(byte readDeviceIdCode, byte objectId)
        {
            var response = new ReadDeviceIdentificationResponse { ReadDeviceIdCode = readDeviceIdCode };
            for (int part = 0; part < 256; part++)
            {
                byte[] rsp = Execute(_slaveAddress, new byte[] { 43, 14, readDeviceIdCode, objectId });
                response.ConformityLevel = rsp[3];
                int at = 7;
                for (int i = 0; i < rsp[6]; i++)
                {
                    response.Objects[rsp[at]] = rsp.Skip(at + 2).Take(rsp[at + 1]).ToArray();
                    at += 2 + rsp[at + 1];
                }
                if (rsp[4] == 0 || readDeviceIdCode == 4)
                {
                    break;
                }
                objectId = rsp[5];
            }
            return response;
        }

        /// <summary>FC 43 with any MEI type: returns the reply data after the MEI type.</summary>
        public byte[] EncapsulatedInterfaceTransport(byte slave, byte meiType, byte[] data)
        {
            return Execute(slave, new byte[] { 43, meiType }.Concat(data ?? new byte[0]).ToArray()).Skip(2).ToArray();
        }

        public ReadFileRecordResponse ReadFileRecord(byte slave, FileRecordCollection records)
        {
            var request = new List<byte>();
            foreach (FileRecord record in records)
            {
                request.AddRange(Pdu(6, record.FileNumber, record.RecordNumber, record.RecordLength));
            }
            byte[] rsp = Execute(slave, new byte[] { 20, (byte)request.Count }.Concat(request).ToArray());
            var data = new ReadFileRecordCollection();
            for (int at = 2; at < 2 + rsp[1]; at += 1 + rsp[at])
            {
                data.Add(Words(rsp, at + 2, (rsp[at] - 1) / 2));
            }
            return new ReadFileRecordResponse { Data = data };
        }

        public WriteFileRecordRequestResponse WriteFileRecord(byte slave, FileRecordCollection records)
        {
            var request = new List<byte>();
            foreach (FileRecord record in records)
            {
                request.AddRange(Pdu(6, record.FileNumber, record.RecordNumber, record.Data.Length));
                request.AddRange(Bytes(record.Data));
            }
            byte[] rsp = Execute(slave, new byte[] { 21, (byte)request.Count }.Concat(request).ToArray());
            var data = new FileRecordCollection();
            for (int at = 2; at + 7 <= rsp.Length; )
            {
                int length = Word(rsp, at + 5);
                data.Add(new FileRecord { FileNumber = Word(rsp, at + 1), RecordNumber = Word(rsp, at + 3), RecordLength = (ushort)length, Data = Words(rsp, at + 7, length) });
                at += 7 + 2 * length;
            }
            return new WriteFileRecordRequestResponse { Data = data };
        }

        /// <summary>Sends a raw PDU and returns the reply PDU (function code first), exception replies included.</summary>
        public byte[] SendPrivateModbusRequest(byte slave, byte[] pdu)
        {
            return Exchange(slave, pdu);
        }

        /// <summary>Sends a raw PDU and reads no reply.</summary>
        public void SendUnconfirmedPrivateModbusRequest(byte slave, byte[] pdu)
        {
            Verbose(() => ("Tx unit " + slave + ": " + ModbusTransport.Hex(pdu)));
            _transport.Send(slave, pdu);
        }

        public void Dispose()
        {
            _transport.Dispose();
        }

        private bool[] ReadBits(byte slave, byte function, ushort start, ushort count)
        {
            byte[] rsp = Execute(slave, Pdu(function, start, count));
            bool[] bits = new bool[count];
            for (int i = 0; i < count; i++)
            {
                bits[i] = (rsp[2 + i / 8] & (1 << (i % 8))) != 0;
            }
            return bits;
        }

        /// <summary>Exchanges a typed request: an exception reply raises SlaveException, another function code IOException.</summary>
        private byte[] Execute(byte slave, byte[] pdu)
        {
            byte[] rsp = Exchange(slave, pdu);
            if (rsp == null)
            {
                return null;
            }
            if (rsp.Length >= 2 && rsp[0] == (pdu[0] | 0x80))
            {
                Warning(() => ("Exception reply " + rsp[1] + " to function " + pdu[0]));
                throw new SlaveException(pdu[0], rsp[1]);
            }
            if (rsp.Length == 0 || rsp[0] != pdu[0])
            {
                throw new IOException("Reply to function " + pdu[0] + " has another function code");
            }
            return rsp;
        }

        private byte[] Exchange(byte slave, byte[] pdu)
        {
            Verbose(() => ("Tx unit " + slave + ": " + ModbusTransport.Hex(pdu)));
            try
            {
                byte[] rsp = _transport.UnicastMessage(slave, pdu);
                Verbose(() => ("Rx unit " + slave + ": " + ModbusTransport.Hex(rsp)));
                return rsp;
            }
            catch (Exception e)
            {
                Error(() => ("Request " + pdu[0] + " to unit " + slave + " failed: " + e.Message));
                throw;
            }
        }

        private void Verbose(Func<string> message)
        {
            if (_logger != null && _logger.IsVerboseEnabled())
            {
                _logger.LogVerbose(message());
            }
        }

        private void Warning(Func<string> message)
        {
            if (_logger != null && _logger.IsWarningEnabled())
            {
                _logger.LogWarning(message());
            }
        }

        private void Error(Func<string> message)
        {
            if (_logger != null && _logger.IsErrorEnabled())
            {
                _logger.LogError(message());
            }
        }

        private static byte[] Pdu(byte function, params int[] words)
        {
            var pdu = new List<byte> { function };
            foreach (int word in words)
            {
                pdu.Add((byte)(word >> 8));
                pdu.Add((byte)word);
            }
            return pdu.ToArray();
        }

        private static IEnumerable<byte> Bytes(ushort[] words)
        {
            return words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w });
        }

        private static ushort Word(byte[] data, int at)
        {
            return (ushort)((data[at] << 8) | data[at + 1]);
        }

        private static ushort[] Words(byte[] data, int at, int count)
        {
            ushort[] words = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                words[i] = Word(data, at + 2 * i);
            }
            return words;
        }
    }
}
