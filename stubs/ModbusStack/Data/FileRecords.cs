// Stand-in for the Modbus master library used by 016/020: file records (FC 20 / 21).
using System.Collections.ObjectModel;

namespace SchneiderElectric.ModbusStack.Data
{
    /// <summary>
    /// One sub-request: file and record number; RecordLength (in registers) for a read, Data for a
    /// write.
    /// </summary>
    public class FileRecord
    {
        public ushort FileNumber { get; set; }
        public ushort RecordNumber { get; set; }
        public ushort RecordLength { get; set; }
        public ushort[] Data { get; set; }
    }

    public class FileRecordCollection : Collection<FileRecord>
    {
    }

    /// <summary>The registers read, one array per sub-request.</summary>
    public class ReadFileRecordCollection : Collection<ushort[]>
    {
    }
}
