using System;

namespace FileManagerProtocol
{
	/// <summary>
	/// decode and rencode open request and open response for protoocol program interface.
	/// </summary>
    internal static class FMPOpen
	{

        /// <summary>
        /// The index in this table is the access-mode byte on the wire: "r" is 1 and "a+" is 6.
        /// Index 0 is the empty string.
        /// </summary>
        static readonly string[] accessModeList = { string.Empty, "r", "w", "a", "r+", "w+", "a+" };

		#region Encode/Decode OpenRq
		/// <summary>
        /// encode open request data part in native format
		/// </summary>
		/// <returns>message data encoded in native format</returns>
		/// <param name="filePath">file to open</param> 
		/// <param name="accessMode">access mode desired by the file opening</param> 
		/// <example> EncodeOpenRqDataInNativeFormat ("file.txt", "r")</example>
        internal static byte[] EncodeOpenRqDataInNativeFormat(string filePath, string accessMode)
		{
			// path
			filePath += '\0';

			// allocate message memory
			byte[] frameData = new byte[System.Text.Encoding.UTF8.GetByteCount(filePath) + 1];
            // Layout is one mode byte, then the path, then a NUL. Example: "file.txt" opened with
            // "r" gives 10 bytes: 0x01, eight path bytes, 0x00.
            frameData[0] = (byte)Array.IndexOf(accessModeList, accessMode);

            System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();
            byte[] utfpath = utf8Encoding.GetBytes(filePath);
            
            Array.Copy (utfpath, 0, frameData, 1, utfpath.Length);
			
			return frameData;
		}
		

		/// <summary>
        /// decode open request data part, from native format
		/// </summary>
		/// <returns>decoded message data</returns>
		/// <param name="data">message data part, in native format, to decode</param>
		/// <param name="path">file path to open</param>
		/// <param name="accessMode">file access mask</param>
		/// <example> DecodeOpenRqDataFromNativeFormat (data, ref path, ref accessMode)</example>
        internal static bool DecodeOpenRqDataFromNativeFormat(byte[] data, ref string path, ref string accessMode)
		{
			// first byte of request frame is accessmode, following is path
			if (data.Length != 0)
			{
                // Mode bytes of 7 and above are rejected. 0 is accepted and yields an empty access
                // mode.
                if (data[0] >= accessModeList.Length)
                    return false;

                accessMode = accessModeList[data[0]];
	
                byte[] pdata = new byte[Convert.ToInt16(data.Length-1)];

                Array.Copy(data, 1, pdata, 0, data.Length-1);

                // The hex round trip maps each byte to one char of the same value. The NUL sent by
                // the encoder stays as a trailing '\0' in path.
                path = Utilities.ConvertBytesTabToStringHex(pdata);
                path = Utilities.ConvertBytesTabToString(path);

                return true;
			}
			else
				return false;
		}

		#endregion


		#region Encode/Decode OpenRsp


		/// <summary>
        /// encode open response data part in native format
		/// </summary>
		/// <returns>message data encoded in native format</returns>
		/// <param name="eid">file descriptor assigned by the server</param>
		/// <param name="index">each file descriptors has a specific local index. When the client wants some information on an open file, this index shall be used.</param>
		/// <example> EncodeOpenRespInNativeFormat (0, 0)</example>
        internal static byte[] EncodeOpenRespInNativeFormat(UInt16 eid, UInt32 index)
		{
			// allocate message memory
			byte[] frameData = new byte[PROTOCOL_CONSTANT.OPENDATA_SIZE];
            frameData[0] = Utilities.GetMostSignificantByte(eid);
            frameData[1] = Utilities.GetLeastSignificantByte(eid);
            // Copies all four bytes of the big-endian index after the 2-byte eid, giving 6 bytes
            // in all.
            Array.Copy(Utilities.From32ToByte(index), 0, frameData, 2, frameData.Length - 2);

			return frameData;
		}
		

		/// <summary>
        /// decode open reponse data part, from native format
		/// </summary>
		/// <returns>decoded message data</returns>
		/// <param name="fid">file descriptor index</param>
		/// <example> DecodeOpenRespDataFromNativeFormat (data, ref fid, ref index)</example>
        internal static bool DecodeOpenRespDataFromNativeFormat(byte[] data, ref UInt16 fid, ref UInt32 index)
		{
            // The caller must supply at least OPENDATA_SIZE bytes, since the length is not checked
            // here.
            fid = Utilities.FromByteTo16(data[0], data[1]);
            index = (UInt32)Utilities.FromByteTo32(data[2], data[3], data[4], data[5]);
			return true;
		}

		#endregion


	}
}
