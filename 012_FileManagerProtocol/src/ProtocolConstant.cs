using System;

namespace FileManagerProtocol
{
	/// <summary>
	/// Define file manager protocol constant
	/// </summary>
	public static class PROTOCOL_CONSTANT
	{
		/// <summary>
		/// protocol version is fixed
		/// </summary>
		public const UInt16 PROTOCOL_VERSION = 0x0100;
		
		/// <summary>
		/// minimum frame length, this constant is define to optimize the data flow control
		/// </summary>
		public const UInt16 MIN_FRAME_SIZE = 204;
		
		/// <summary>
		/// protocol header length
		/// </summary>
		public const UInt16 HEADER_SIZE = 14;

		/// <summary>
		/// size of open message data
		/// </summary>
		public const UInt16 OPENDATA_SIZE= 6;
		
		/// <summary>
		/// size of minimum message data of read message
		/// </summary>
		public const UInt16 READDATA_MINSIZE= 4;

        /// <summary>
        /// Write response data part: a 4-byte index plus a 16-bit written count. The read request
        /// also totals 6 bytes, READDATA_MINSIZE plus 2, but it is built from other constants, so
        /// changing one does not change the other.
        /// </summary>
        public const UInt16 WRITEDATA_SIZE = 6;
		/// <summary>
		/// min directory content size, used to allocate memory
		/// </summary>
		public const UInt16 READ_DIR_MIN_SIZE= 28;

		/// <summary>
		/// size of negotiate message data
		/// </summary>
		public const UInt16 NEGOTIATE_SIZE = 8;

	}
	/*------------------------------------------------------------------------------

	The define below are used to verify the header of each received frame

	------------------------------------------------------------------------------*/

	//---File manager protocol data source error response, from transmit function---
	/// <summary>
    /// define error codes, for asserting frame
	/// </summary>
	public static class ERROR_CODES
	{
		/// <summary>
		/// error code: Unspecified error
		/// </summary>
        public const UInt16 UNSPECIFIED_ERROR = 0x8080;
		/// <summary>
		/// error code: Frame short than minimal requiered frame message size
		/// </summary>
        public const UInt16 FRAME_INV_LGTH = 0x8081;
		/// <summary>
		/// error code: Header length unknwon
		/// </summary>
        public const UInt16 HEADER_INV_LGTH = 0x8082;
		/// <summary>
		/// error code: Message length error
		/// </summary>
        public const UInt16 MESSAGE_INV_LGTH = 0x8083;
		/// <summary>
		/// error code: unknown Code
		/// </summary>
        public const UInt16 UNKNOWN_CODE = 0x8180;
		/// <summary>
		/// error code: unknown subCode
		/// </summary>
        public const UInt16 UNKNOWN_SUBCODE = 0x8181;
		/// <summary>
		/// error code: client provide not matching sequence number and acknowlegdge number
		/// </summary>
        public const UInt16 SEQUENCEMENT_ERROR = 0x8182;
		/// <summary>
		/// error code: unknown client id
		/// </summary>
        public const UInt16 UNKWOWN_CLIENTID = 0x8280;
		/// <summary>
		/// error code: unknown file descriptor
		/// </summary>
        public const UInt16 UNKWOWN_FID = 0x8281;
		/// <summary>
		/// error code: directory descriptor unknown
		/// </summary>
        public const UInt16 UNKNOWN_DID = 0x8282;
		/// <summary>
		/// error code: maximum number of clients reached
		/// </summary>
        public const UInt16 MAXNB_CLIENT_REACHED = 0x8380;
		/// <summary>
		/// error code: maximum number of file descriptors reached
		/// </summary>
        public const UInt16 MAXNB_FID_REACHED = 0x8381;
		/// <summary>
		/// error code: maximum number of directory descriptors reached
		/// </summary>
        public const UInt16 MAXNB_DID_REACHED = 0x8382;
        /// <summary>
        /// error code: frame Time Out
        /// </summary>
        public const UInt16 FRAME_IN_TO = 0x9010;
	}
	
	/*------------------------------------------------------------------------------
		
		define below are used to code the function performed and encode the FCODE field

	------------------------------------------------------------------------------*/
	/// <summary>
    /// define function codes
	/// </summary>
	public static class FUNCTION_CODE
	{
		/// <summary>
        /// function code: NEGOTIATE, cf documentation
		/// </summary>
		public const byte NEGOTIATE = 0x01;
		/// <summary>
        /// function code: OPEN, cf documentation
		/// </summary>
		public const byte OPEN = 0x02;
		/// <summary>
        /// function code: CLOSE, cf documentation
		/// </summary>
		public const byte CLOSE = 0x03;
		/// <summary>
        /// function code: READ, cf documentation
		/// </summary>
		public const byte READ = 0x04;
        /// <summary>
        /// function code: WRITE, cf documentation
        /// </summary>   
        public const byte WRITE = 0x05;
		/// <summary>
        /// function code: ENTOPE, cf documentation
		/// </summary>
		public const byte ENTOPE = 0x06;
		/// <summary>
        /// function code: STATUS, cf documentation
		/// </summary>
		public const byte STATUS = 0x07;

	}

	/// <summary>
    /// define function sub codes
	/// </summary>
	public static class FUNCTION_SUBCODE
	{
		/// <summary>
        /// for READ and WRITE, to read and write in a file, cf documentation
		/// </summary>
		public const byte READFILE = 0x01;
		/// <summary>
        /// for READ and WRITE, to read and write in a directory, cf documentation
		/// </summary>
		public const byte READDIR = 0x02;
        /// <summary>
        /// for READ only, to get the file current ptr, cf documentation
        /// </summary>
		public const byte READTELL = 0x03;
        /// <summary>
        /// for WRITE only, to write in file, cf documentation
        /// </summary>
        public const byte WRITEFILE = 0x01;
        /// <summary>
        /// for WRITE only, to set the file current ptr, cf documentation
        /// </summary>
        public const byte WRITESEEK = 0x02;
		/// <summary>
        /// OPEN, to open a file, cf documentation
		/// </summary>
		public const byte OPENFILE = 0x01;
		/// <summary>
        /// OPEN, to open a directory, cf documentation
		/// </summary>
		public const byte OPENDIR  = 0x02;
		/// <summary>
        /// CLOSE, to close a file, cf documentation
		/// </summary>
		public const byte CLOSEFILE = 0x01;
		/// <summary>
        /// CLOSE, to close a directory, cf documentation
		/// </summary>
		public const byte CLOSEDIR = 0x02;
		/// <summary>
        /// OPE, to remove a file, cf documentation
		/// </summary>
		public const byte OPE_SUB_CODE_REMOVE = 0x01;
		/// <summary>
        /// OPE, to remove a directory, cf documentation
		/// </summary>
		public const byte OPE_SUB_CODE_REMDIR = 0x02;
		/// <summary>
        /// OPE, to create a file or a directory, cf documentation
		/// </summary>
		public const byte OPE_SUB_CODE_MAKE = 0X03;
		/// <summary>
        /// OPE, to rename a file or a directory, cf documentation
		/// </summary>
		public const byte OPE_SUB_CODE_RENAME = 0x04;
		/// <summary>
        /// STATUS, flag the end of file, cf documentation
		/// </summary>
		public const byte STATUS_EOF = 0x01;
		/// <summary>
        /// STATUS, flag some error status, cf documentation
		/// </summary>
		public const byte STATUS_ERROR = 0x02;
	}

	/// <summary>
    /// define the protocol parameters
	/// </summary>
	public static class PROTOCOL_CHARACT
	{
		/// <summary>
        /// Protocol major version
		/// </summary>
		public const byte PROTOCOL_VERSION_MAJOR = 0x01;
		/// <summary>
        /// Protocol minor version
		/// </summary>
		public const byte PROTOCOL_VERSION_MINOR  = 0x00;
		/// <summary>
        /// Message total size
		/// </summary>
		public const UInt16 FMP_MESSAGE_SIZE = 232;
		/// <summary>
        /// maximum buffer size
		/// </summary>
		public const UInt16 FMP_MAXBUFF_SIZE = 228;
		/// <summary>
        /// minimum value of time out between two frames
		/// </summary>
		public const UInt16 FMP_MIN_TIMEOUT = 500;
		/// <summary>
        /// maximum value of time out between two frames
		/// </summary>
		public const UInt16 FMP_MAX_TIMEOUT = 20000;
	}
}
