using System;

namespace FileManagerProtocol
{
	/// <summary>
    /// this class provide function to encode and decode request and response for function read
	/// </summary>
    internal static class FMPRead
	{
		#region Encode/Decode ReadRq

		/// <summary>
		/// encode message data part, for Read function request, in native format
		/// </summary>
		/// <returns>message data formated in native mode, for read request</returns>
		/// <param name="u16ToReadByte">number of bytes to read in the file</param> 
		/// <param name="u32Offset">offset to seek before the file reading.<br> = 0 means no seek</br> <br>&lt; 0 means positive position</br><br>&gt; 0 means negative position</br></param> 
		/// <example> EncodeReadRqDataInNativeFormat (512, 0)</example>
		internal static byte[] EncodeReadRqDataInNativeFormat (UInt16 u16ToReadByte, UInt32 u32Offset)
		{
			// length
			int l_data_id = 0;
            // The request is 6 bytes: a 16-bit byte count, then a 32-bit offset, both big-endian.
            // Example: 512 at offset 0 gives 02 00 00 00 00 00.
            byte[] frameData = new byte[PROTOCOL_CONSTANT.READDATA_MINSIZE + sizeof(UInt16)];

            frameData[l_data_id++] = Utilities.GetMostSignificantByte(u16ToReadByte);
			frameData[l_data_id++] = Utilities.GetLeastSignificantByte(u16ToReadByte);

            byte[] tab = Utilities.From32ToByte(u32Offset);
			Array.Copy(tab, 0, frameData, l_data_id, tab.Length);
			return frameData;
		}

		#endregion


		#region Encode/Decode ReadRsp


		/// <summary>
		/// encode message data part, for Read function response, in native format
		/// </summary>
		/// <returns>message data formated in native mode, for read response</returns>
		/// <param name="index">file descriptor used in the read request</param> 
		/// <param name="buffer">data read in the file, file descriptor</param> 
		/// <example> EncodeReadRespDataInNativeFormat (0, dataBuffer)</example>
		internal static byte[] EncodeReadRespDataInNativeFormat (UInt32 index, byte[] buffer)
		{
			// The response is the 4-byte index followed by the data read. A 512-byte read gives a
			// 516-byte data part.
			byte[] data = new byte[buffer.Length+PROTOCOL_CONSTANT.READDATA_MINSIZE];

            Array.Copy(Utilities.From32ToByte(index), data, PROTOCOL_CONSTANT.READDATA_MINSIZE);
			
			// data
			Array.Copy(buffer, 0, data, PROTOCOL_CONSTANT.READDATA_MINSIZE, buffer.Length);
			
			return data;
		}
		

		/// <summary>
		/// decode message data part, for Read function reponse, from native format
		/// </summary>
		/// <returns>decoded message data</returns>
		/// <param name="data">Message data part of recieved string</param>
		/// <param name="index">Response index</param>
		/// <param name="buffer">Read data buffer in response</param>
		/// <example> DecodeReadRspDataFromInNativeFormat (data, ref index, ref buffer)</example>
        internal static bool DecodeReadRspDataFromInNativeFormat(byte[] data, ref UInt32 index, ref byte[] buffer)
		{
			int data_rx_id = 0;

            // C# evaluates arguments left to right, so the post-increments read bytes 0 to 3 in
            // order and leave data_rx_id at 4. Exactly 4 input bytes give an empty buffer.
            index = (UInt32)Utilities.FromByteTo32(data[data_rx_id++], data[data_rx_id++], data[data_rx_id++], data[data_rx_id++]);
			
			// allocate data part
			buffer = new byte[data.Length-data_rx_id];
			
			// fill it with recieved data
			Array.Copy (data, data_rx_id, buffer, 0, (data.Length - data_rx_id));
			return true;
		}


		#endregion
	

		#region Encode/Decode ReadRq


		/// <summary>
		/// decode message data part, for Read function request, from native format
		/// </summary>
		/// <returns>decoded message data</returns>
		/// <param name="u16ToReadByte">number of bytes to read in the file</param>
		/// <param name="u32Offset">offset to seek before the file reading.</param>
		/// <example> DecodeReadRqDataFromNativeFormat (data, ref u16ToReadByte, ref u32Offset)</example>
		internal static bool DecodeReadRqDataFromNativeFormat (byte[] data, ref UInt16 u16ToReadByte, ref UInt32 u32Offset)
		{
            // Expects at least 6 bytes; the serializer requires exactly 6.
            u16ToReadByte = Utilities.FromByteTo16(data[0], data[1]);
            u32Offset = (UInt32)Utilities.FromByteTo32(data[2], data[3], data[4], data[5]);
			return true;
		}


		#endregion
	}
}
