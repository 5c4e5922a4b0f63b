// Stand-in for the Modbus master library used by 016/020: the replies of the requests whose
// answer is more than a list of values (FC 12, 17, 20, 21, 22, 43/14), decoded.
using System.Collections.Generic;
using SchneiderElectric.ModbusStack.Data;

namespace SchneiderElectric.ModbusStack.Message
{
    /// <summary>FC 12: status, event count, message count and the event bytes.</summary>
    public class GetCommEventLogResponse
    {
        public ushort Status { get; set; }
        public ushort EventCount { get; set; }
        public ushort MessageCount { get; set; }
        public byte[] Events { get; set; }
    }

    /// <summary>FC 22: the echo of the request.</summary>
    public class MaskWriteRegisterResponse
    {
        public ushort StartAddress { get; set; }
        public ushort AndMask { get; set; }
        public ushort OrMask { get; set; }
    }

    /// <summary>FC 17: the device-specific bytes after the byte count (server id, run indicator, ...).</summary>
    public class ReportServerIdResponse
    {
        public byte[] Data { get; set; }
    }

    /// <summary>FC 43 / MEI 14: the objects by id, gathered over every part of the reply.</summary>
    public class ReadDeviceIdentificationResponse
    {
        public byte ReadDeviceIdCode { get; set; }
        public byte ConformityLevel { get; set; }
        public IDictionary<byte, byte[]> Objects { get; } = new SortedDictionary<byte, byte[]>();
    }

    /// <summary>FC 20: one register array per sub-request.</summary>
    public class ReadFileRecordResponse
    {
        public ReadFileRecordCollection Data { get; set; }
    }

    /// <summary>FC 21: the records the device echoed.</summary>
    public class WriteFileRecordRequestResponse
    {
        public FileRecordCollection Data { get; set; }
    }
}
