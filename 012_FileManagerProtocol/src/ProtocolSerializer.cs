using System;
using FileManagerProtocol.UserControl;
using log4net;
using log4net.Core;
using static FileManagerProtocol.UserControl.FMPMonitoring;

namespace FileManagerProtocol
{
	/// <summary>
    /// each functions of this class will use the three function EncodeMessageInNativeFormat DecodeMessageFromNativeFormat
    /// to decode and encode useful message data part
    /// Each request or response function has its encode /decode.
    /// 
    /// after decoding the message data part, function can check length of messagedata part.
	/// </summary>
    public static class ProtocolSerializer
	{
		#region Serializer functions

		/// <summary>
        /// build data frame in native format from local structure.
		/// </summary>
		/// <param name="messageToSerialize">message containing the structure of data to frame.</param>
		/// <returns>string corresponding to the data frame.</returns>
		/// <example> EncodeMessageInNativeFormat (currentMessage)</example>
        public static byte[] EncodeMessageInNativeFormat(FMP_Message messageToSerialize)
		{
			// Every encoded frame is logged as outgoing. The error code passed to the monitor is 0
			// unless isError is set, so normal frames show their function name.
			byte[] serializedData = FMPHeader.EncodeMessageInNativeFormat (messageToSerialize);
            FMPMonitoring.DisplayData (MessageType.Outgoing, FMPMonitoring.ByteToHex (serializedData), messageToSerialize.fmp_header.u08Code,
                messageToSerialize.fmp_header.isError ? messageToSerialize.fmp_header.u16Error : (ushort)0);

			return serializedData;
		}
		

		/// <summary>
        /// decode data frame in native format to an FMP_Message structure.
		/// </summary>
		/// <param name="serializedMessage">frame to decode.</param>
		/// <returns>message containing the structure corresponding to the data frame.</returns>
		/// <example> FMP_Message currentMessage = DecodeMessageFromNativeFormat (rxframe)</example>
        public static FMP_Message DecodeMessageFromNativeFormat(byte[] serializedMessage)
		{
            // A null frame gives an error message with FRAME_INV_LGTH and is not logged. An empty
            // array goes on to the header decoder, which reports FRAME_IN_TO.
            if(serializedMessage != null)
            {
                FMP_Message decodedMessage = FMPHeader.DecodeMessageHeaderFormNative(serializedMessage);
                // Frames are logged even when decoding failed; the error code then drives the
                // label and the red colour.
                FMPMonitoring.DisplayData(MessageType.Incoming, FMPMonitoring.ByteToHex(serializedMessage), decodedMessage.fmp_header.u08Code,
                    decodedMessage.fmp_header.isError? decodedMessage.fmp_header.u16Error: (ushort)0);
                return decodedMessage;
            }
            FMP_Message errorMessage = new FMP_Message();
            errorMessage.fmp_header.isError = true;
            errorMessage.fmp_header.u16Error = ERROR_CODES.FRAME_INV_LGTH;
            return errorMessage;
		}

		#endregion
		

        #region Negotiate



		/// <summary>
        /// encode data frame in native format for negotiate function from parameters
		/// </summary>
		/// <param name="u16vProt">version of the protocol which will apply en tcp session.</param>
		/// <param name="u16MaxBuffSize">maximum buffer data size accepted between client and server, input value must be <= FMP_MAXBUFF_SIZE.</param>
		/// <param name="u16TimeOut">time that the server shall wait for a request between two frame</param>
		/// <param name="u16RequesterId">protocol client self-selected identifier.</param>
		/// <param name="messageData">output message data part of negotiate frame.</param>
		/// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string).</returns>
		/// <example> byte[] txFrame = null; if (EncodeNegotiateMessageData (0x0100, 512, 1000, 0, ref txFrame) success)</example>
        public static bool EncodeNegotiateMessageData(UInt16 u16vProt, UInt16 u16MaxBuffSize, UInt16 u16TimeOut, UInt16 u16RequesterId, ref byte[] messageData)
		{
            // The inner encoder takes the requester id first, but the wire order is version,
            // buffer size, timeout, requester id. Always returns true.
            messageData = FMPNegotiate.EncodeNegotiateRqInNativeFormat(u16RequesterId, u16vProt, u16MaxBuffSize, u16TimeOut);
			return true;
		}

        /// <summary>
        /// decode data buffer from response negotiate message in native format to protocol parameters
        /// </summary>
        /// <param name="messageData">Input message received frame from the server</param>
        /// <param name="u16ClientId">output client ID</param>
        /// <param name="u16vProt">version of the protocol which will apply en tcp session.</param>
        /// <param name="u16MaxBuffSize">maximum buffer data size accepted between client and server, input value must be <= FMP_MAXBUFF_SIZE.</param>
        /// <param name="s16TimeOut">time that the server shall wait for a request between two frame</param>
        /// <returns>decoded message data</returns>
        /// <example> DeoceNegotiateMessageData (rxMessageData, ref u16ClientId, ref u16vProt, ref u16MaxBuffSize, ref s16TimeOut)</example>
        public static bool DeoceNegotiateMessageData(byte[] messageData, ref UInt16 u16ClientId, ref UInt16 u16vProt, ref UInt16 u16MaxBuffSize, ref Int16 s16TimeOut)
		{
			// Shorter data parts are rejected. Longer ones are accepted and the extra bytes
			// ignored.
			if (messageData.Length < PROTOCOL_CONSTANT.NEGOTIATE_SIZE)
				return false;
			return FMPNegotiate.DecodeNegotiateRespFromNativeFormat(messageData, ref u16ClientId, ref u16vProt, ref u16MaxBuffSize, ref s16TimeOut);
		}
		#endregion

		#region Open
		/// <summary>
        /// encode data buffer in native format from open reuqest function parameters
		/// </summary>
		/// <param name="filePath">file to open.</param>
		/// <param name="accessMode">access mask for the open function.</param>
		/// <param name="messageData">output string of open file request message data part</param>
		/// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
		/// <example> byte[] txMessageData = null; if EncodeOpenReqMessageData ("test.txt", "r", ref txMessageData)</example>
        public static bool EncodeOpenReqMessageData(string filePath, string accessMode, ref byte[] messageData)
		{
			// A null path or mode is rejected before encoding.
			if (filePath == null || accessMode == null)
				return false;
            messageData = FMPOpen.EncodeOpenRqDataInNativeFormat(filePath, accessMode);
			return true;
        }

        /// <summary>
        /// encode data buffer in native format from open response function parameters
        /// </summary>
        /// <param name="eid">file descriptor assigned by the server. .</param>
        /// <param name="index">local index of the open file.</param>
        /// <param name="messageData">output string of open response message data part</param>
        /// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
        /// <example> byte[] txMessageData = null; if EncodeOpenRespMessageData (0, 0, ref txMessageData)</example>
        public static bool EncodeOpenRespMessageData(UInt16 eid, UInt32 index, ref byte[] messageData)
        {
            messageData = FMPOpen.EncodeOpenRespInNativeFormat(eid, index);
            return true;
        }

        /// <summary>
        /// decode open file message data part after a reception from native format
		/// </summary>
		/// <param name="data">data part to decode.</param>
		/// <param name="path">file path to open.</param>
		/// <param name="accessMode">access mask for the open function.</param>
		/// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
		/// <example> string path = null, accessMode = null; if (DecodeOpenReqMessagedata (rxMessageData, ref path, ref accessMode) success)</example>
		public static bool DecodeOpenReqMessagedata (byte[] data, ref string path, ref string accessMode)
		{
			// Empty data is rejected here; a mode byte outside the table is rejected by the
			// decoder.
			if (data == null || data.Length == 0)
				return false;
            return FMPOpen.DecodeOpenRqDataFromNativeFormat(data, ref path, ref accessMode);
		}
		
        /// <summary>
        /// decode open response message data part after a reception from native format
        /// </summary>
        /// <param name="data">data part to decode.</param>
        /// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
        /// <example> if (DecodeOpenRespMessageData (rxMessageData, ref fid, ref index) success)</example>
        public static bool DecodeOpenRespMessageData(byte[] data, ref UInt16 fid, ref UInt32 index)
		{
			// At least 6 bytes: a 2-byte fid and a 4-byte index. Any extra bytes are ignored.
			if (data == null || (data.Length < PROTOCOL_CONSTANT.OPENDATA_SIZE))
				return false;
            return FMPOpen.DecodeOpenRespDataFromNativeFormat(data, ref fid, ref index);
		}
		#endregion


		#region Read

		/// <summary>
        /// encode file read request message data part from read function parameters.
		/// </summary>
		/// <param name="u16ToReadByte">number of bytes to read</param>
		/// <param name="u32Offset">offset in the file to read.</param>
		/// <param name="messageData">output string of read request message data part</param>
		/// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
		/// <example> byte[] txMessageData = null; if (EncodeReadReqMessageData (512, 0, ref txMessageData) success)</example>
        public static bool EncodeReadReqMessageData(UInt16 u16ToReadByte, UInt32 u32Offset, ref byte[] messageData)
		{
            // Always 6 bytes.
            messageData = FMPRead.EncodeReadRqDataInNativeFormat(u16ToReadByte, u32Offset);
			return true;
		}

        /// <summary>
        /// encode file read response message data part in native format from function parameters.
        /// </summary>
        /// <param name="index">file descriptor used in read request</param>
        /// <param name="readBuffer">data read from the file</param>
        /// <param name="messageData">output string of read response message data part</param>
        /// <returns>boolean, success of the encoding (return <code>false</code> if arguments has not been converted properly to string)</returns>
        public static bool EncodeReadRspMessageData(UInt32 index, byte[] readBuffer, ref byte[] messageData)
        {
            // The data part is 4 bytes longer than readBuffer.
            messageData = FMPRead.EncodeReadRespDataInNativeFormat(index, readBuffer);
            return true;
        }

		/// <summary>
        /// decode read request message data part in native format
		/// </summary>
		/// <param name="data">data part to decode</param>
		/// <param name="u16ToReadByte">number of bytes to read</param>
		/// <param name="u32Offset">offset in the file to read</param>
		/// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
		/// <example> if (DecodeReadReqMessageData (rxMessageData, ref u16ToReadByte, ref u32Offset) success)</example>
        public static bool DecodeReadReqMessageData(byte[] data, ref UInt16 u16ToReadByte, ref UInt32 u32Offset)
		{
			// Unlike the other decoders, this one requires exactly 6 bytes, so longer input is
			// rejected.
			if (data == null || data.Length!=(PROTOCOL_CONSTANT.READDATA_MINSIZE + sizeof(UInt16)))
				return false;
            return FMPRead.DecodeReadRqDataFromNativeFormat(data, ref u16ToReadByte, ref u32Offset);
		}

		/// <summary>
        /// decode read response message data part in native format
		/// </summary>
		/// <param name="data">whole read message</param> 
		/// <param name="index">file descriptor used in the read request</param> 
		/// <param name="readBuffer">read data frame</param> 
		/// <returns>boolean for result test (return <code>false</code> if arguments has not been converted properly to string)</returns>
		/// <example> if DecodeReadRespMessageData (rxMessageData, ref index, ref dataBuffer) success</example>
        public static bool DecodeReadRespMessageData(byte[] data, ref UInt32 index, ref byte[] readBuffer)
		{
            // Only the 4-byte index is required; exactly 4 bytes yield an empty readBuffer.
            if (data == null || (data.Length < PROTOCOL_CONSTANT.READDATA_MINSIZE))
				return false;
            return FMPRead.DecodeReadRspDataFromInNativeFormat(data, ref index, ref readBuffer);
		}

		#endregion

        #region Write
        /// <summary>
        /// An empty buffer is accepted and gives a 4-byte data part holding only the offset.
        /// </summary>
        public static bool EncodeWriteReqMessageData(byte[] dataBuffer, UInt32 offset, ref byte[] messageData)
        {
            if (dataBuffer == null)
                return false;
            messageData = FMPWrite.EncodeWriteRqDataInNativeFormat(dataBuffer, offset);
            return true;
        }

        public static bool DecodeWriteReqMessageData(byte[] data, ref UInt32 offset, ref byte[] buffer)
        {
            // READDATA_MINSIZE is reused here because it equals the 4-byte offset width. Exactly 4
            // bytes give an empty buffer.
            if (data == null || (data.Length < PROTOCOL_CONSTANT.READDATA_MINSIZE) )
                return false;
            // The inner decoder takes buffer before offset, the reverse of this method's
            // parameters.
            return FMPWrite.DecodeWriteRqDataFromNativeFormat(data, ref  buffer, ref offset);
        }

        public static bool EncodeWriteRspMessageData(UInt32 index, UInt16 writtenBytes, ref byte[] messageData)
        {
            messageData = FMPWrite.EncodeWriteRspDataInNativeFormat(index, writtenBytes);
            return true;
        }

        public static bool DecodeWriteRespMessageData(byte[] data, ref UInt32 index, ref UInt16 writtenBytes)
        {
            // At least WRITEDATA_SIZE (6) bytes: a 4-byte index and a 16-bit written count.
            if (data == null || (data.Length < PROTOCOL_CONSTANT.WRITEDATA_SIZE))
                return false;
            return FMPWrite.DecodeWriteRspDataFromInNativeFormat(data, ref index, ref writtenBytes);
        }
        #endregion
    }
}
