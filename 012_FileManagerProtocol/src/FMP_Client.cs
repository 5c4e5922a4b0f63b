using System;

namespace FileManagerProtocol
{
	/// <summary>
	/// contain parameters of client recieved during the server protocol negotiation.
	/// </summary>
	public class FMP_Client
	{
		/// <summary>
		/// ID of the client
		/// </summary>
        public UInt16 u16ClientId;

		/// <summary>
		/// Indicates the protocol version used be the client
		/// </summary>
		public UInt16 u16VProt;

		/// <summary>
		/// Indicates the maximum buffer size. This parameter shall be the same as the server.
		/// </summary>
		public UInt16 u16MaxDataSize;
		
		/// <summary>
		/// Indicates the maximum time  for which the client shall wait for recieved server messages.
		/// </summary>
        public Int16 s16Timeout;


		/// <summary>
		/// Initialize client parameter
		/// </summary>
		/// <param name="u16ProtVersion">Indicates the protocol version used be the client</param>
		/// <param name="u16MaxDatSz">Indicates the maximum buffer size. This parameter shall be the same as the server.</param>
		/// <param name="s16TO">Indicates the maximum time  for which the client shall wait for recieved server messages.</param>
		/// <param name="u16RequesterId">protocol client self-selected identifier.</param>
        public FMP_Client(UInt16 u16ProtVersion, UInt16 u16MaxDatSz, Int16 s16TO, UInt16 u16RequesterId)
		{
            // Only the negotiated parameters and the requester id are set here. u16ClientId stays
            // 0 until the caller assigns it.
            u16VProt = u16ProtVersion;
			s16Timeout = s16TO;
            u16MaxDataSize = u16MaxDatSz;
            u16ReqId = u16RequesterId;
		}
        /// <summary>
        /// Identifier chosen by the client itself, kept separate from u16ClientId.
        /// </summary>
        public UInt16 u16ReqId;
	}

}
