using System;
using System.Diagnostics;

namespace FileManagerProtocol
{
	/// <summary>
	/// this class provide function to encode and decode message associated to the protocol function negotiate
	/// </summary>
    internal static class FMPNegotiate
	{
		#region Encode / Decode  rx from class to string
		/// <summary>
		/// builde message data part, for negotiate function request, in native format
		/// </summary>
		/// <returns>message data formated in native mode, for negotiate request</returns>
		/// <param name="u16RequesterId">protocol client self-selected identifier.</param>
		/// <param name="u16vProt">Indicates the protocol version.cf protocol specification values</param> 
		/// <param name="u16MaxBuffSize">Indicates the maximum buffer size to exchange with the client.</param> 
		/// <param name="u16TimeOut">Indicates the timeout value in millisecond for which the server shall wait for recieved client messages.cf protocol specification values</param>  
		/// <example> EncodeNegotiateRqInNativeFormat (u16RequesterId, u16vProt, u16MaxBuffSize, u16TimeOut)</example>
		internal static byte[] EncodeNegotiateRqInNativeFormat (UInt16 u16RequesterId, UInt16 u16vProt, UInt16 u16MaxBuffSize, UInt16 u16TimeOut)
		{
			int l_data_id = 0;
            byte[] nego = new byte[PROTOCOL_CONSTANT.NEGOTIATE_SIZE];

            // Wire order is version, max buffer size, timeout, then requester id, each big-endian,
            // 8 bytes in all. This differs from the parameter order.
            nego[l_data_id++] = Utilities.GetMostSignificantByte(u16vProt);
            nego[l_data_id++] = Utilities.GetLeastSignificantByte(u16vProt);

            nego[l_data_id++] = Utilities.GetMostSignificantByte(u16MaxBuffSize);
            nego[l_data_id++] = Utilities.GetLeastSignificantByte(u16MaxBuffSize);

            nego[l_data_id++] = Utilities.GetMostSignificantByte(u16TimeOut);
			nego[l_data_id++] = Utilities.GetLeastSignificantByte(u16TimeOut);
			
            nego[l_data_id++] = Utilities.GetMostSignificantByte(u16RequesterId);
			nego[l_data_id] = Utilities.GetLeastSignificantByte(u16RequesterId);

			return nego;
		}
		

		/// <summary>
		/// decode message data part, for negotiate function response, from native format
		/// </summary>
		/// <returns>message data formated in native mode, for negotiate response</returns>
		/// <param name="messageData">message data part of negotiate response</param>
		/// <param name="ClientId">client identifier assigned by the server</param>
		/// <param name="u16vProt">Indicates the protocol version.cf protocol specification values</param> 
		/// <param name="u16MaxBuffSize">Indicates the maximum buffer size exchange with the client.</param> 
		/// <param name="s16TimeOut">Indicates the timeout value in millisecond for which the server shall wait for recieved client messages.cf protocol specification values</param>  
		/// <example> DecodeNegotiateRespFromNativeFormat (messageData, ref ClientId, ref u16vProt, ref u16MaxBuffSize, ref s16TimeOut)</example>
        internal static bool DecodeNegotiateRespFromNativeFormat(byte[] messageData, ref UInt16 ClientId, ref UInt16 u16vProt, ref UInt16 u16MaxBuffSize, ref Int16 s16TimeOut)
		{
            // Same layout as the request, with the server-assigned client id in bytes 6 and 7. The
            // caller must supply at least NEGOTIATE_SIZE bytes, since the length is not checked
            // here.
            u16vProt = Utilities.FromByteTo16(messageData[0], messageData[1]);
            u16MaxBuffSize = Utilities.FromByteTo16(messageData[2], messageData[3]);
            // The timeout is reinterpreted as signed, so wire values above 0x7FFF come out
            // negative; for example 0xFFFF gives -1.
            s16TimeOut = (Int16)Utilities.FromByteTo16(messageData[4], messageData[5]);
            ClientId = Utilities.FromByteTo16(messageData[6], messageData[7]);
			Debug.WriteLine ("Negitiate\nu16vProt: " + u16vProt + ": u16MaxBuffSizes16TimeOut: " + s16TimeOut + "ClientId: " + ClientId);
            // Always returns true, so a failure can only surface as an exception.
            return true;
		}

		#endregion
	}
}
