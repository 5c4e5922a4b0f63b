using System;
using log4net;
using log4net.Core;
using Array = System.Array;

namespace FileManagerProtocol
{
	/// <summary>
    /// contain local definition of a message, message is defined in a native format
	/// </summary>
    public struct FMP_Header
    {
        public UInt16 u16ClientId;
        public byte u08SeqId;
        public byte u08AckId;

        /// <summary>
        /// Decoding sets isError only together with isResponse.
        /// </summary>
        public bool isResponse;
        public byte u08Code;
        public byte u08SubCode;
        /// <summary>
        /// For requests the second header word lands here; for responses it goes to u16Error
        /// instead.
        /// </summary>
        public UInt16 EID;

        public bool isError;
        public UInt16 u16Error;
    }

    public struct FMP_Message
    {
        public FMP_Header fmp_header;
        /// <summary>
        /// Written to the frame as the data size field. It must equal the length of tu08MessageData
        /// for the receiver to accept the frame.
        /// </summary>
        public UInt16 u16MessageDataSize;
        public byte[] tu08MessageData;
    };
}
