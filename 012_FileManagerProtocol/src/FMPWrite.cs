/*
 * Packs and unpacks the payload of write requests and responses. A request is a 4-byte big-endian
 * offset followed by the bytes to write. A response is a 4-byte index followed by a 2-byte written
 * count, six bytes in all.
 */
using System;

namespace FileManagerProtocol
{
    /// <summary>
    /// encode and decode FMP_Message message data part for write function request and response
    /// </summary>
    internal static class FMPWrite
    {

        #region Encode/Decode Write Request

        public static byte[] EncodeWriteRqDataInNativeFormat(byte[] buffer, UInt32 u32Offset)
        {
            byte[] data = new byte[buffer.Length + 4];
            byte[] tab = Utilities.From32ToByte(u32Offset);
            Array.Copy(tab, data, 4);
            Array.Copy(buffer, 0, data, 4, buffer.Length);

            return (data);
        }

        public static bool DecodeWriteRspDataFromInNativeFormat(byte[] data, ref UInt32 index, ref UInt16 writtenBytes)
        {
            int data_rx_id = 0;
            // C# evaluates arguments left to right, so the post-increments read bytes 0 to 3 in
            // order. This method does no length check; the serializer rejects data shorter than
            // WRITEDATA_SIZE before calling it.
            index = (UInt32)Utilities.FromByteTo32(data[data_rx_id++], data[data_rx_id++], data[data_rx_id++], data[data_rx_id++]);
            writtenBytes = Utilities.FromByteTo16(data[data_rx_id++], data[data_rx_id++]);
            return true;
        }

        public static byte[] EncodeWriteRspDataInNativeFormat(UInt32 index, UInt16 writtenBytes)
        {
            byte[] data = new byte[6];
            byte[] tab = Utilities.From32ToByte(index);
            Array.Copy(tab, data, 4);
            data[4] = Utilities.GetMostSignificantByte(writtenBytes);
            data[5] = Utilities.GetLeastSignificantByte(writtenBytes);

            return (data);
        }

        public static bool DecodeWriteRqDataFromNativeFormat(byte[] data, ref byte[] buffer, ref UInt32 offset)
        {
            // Exactly 4 bytes is accepted and yields an empty buffer.
            if (data.Length < 4)
                return false;

            offset = (UInt32)Utilities.FromByteTo32(data[0], data[1], data[2], data[3]);

            // allocate data part
            buffer = new byte[data.Length - 4];

            // fill it with recieved data
            Array.Copy(data, 4, buffer, 0, buffer.Length);
            return true;
        }
        #endregion
    }
}
