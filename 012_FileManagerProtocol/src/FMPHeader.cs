/*
 * Converts between the FMP_Message structure and a frame made of a 14-byte big-endian header
 * followed by the payload. DecodeMessageHeaderFormNative checks the frame length, splits the code
 * byte into flags and function code, and copies the payload only when the declared data size
 * matches. It reports every failure through isError and u16Error instead of throwing.
 * EncodeMessageInNativeFormat writes the same fields at the same offsets, so a frame it builds
 * decodes back through the other method.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Core;

namespace FileManagerProtocol
{
	
	internal static class FMPHeader
	{
		/// <summary>
		/// Only the decode path uses this logger, at Debug level, when a frame ends up flagged as
		/// an error.
		/// </summary>
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        // header offset
		private const byte CLIENTID_ID	= 0;
		/// <summary>
		/// Each offset adds the width of the previous field, giving 0, 4, 5, 6, 8, 9, 10, 12 and
		/// 14. The client id uses only bytes 0 and 1; the code never reads or writes bytes 2 and 3.
		/// </summary>
		private const byte SEQ_ID 		= CLIENTID_ID + 4;
		private const byte ACK_ID 		= SEQ_ID	+ 1;
		private const byte RDATA_ID		= ACK_ID	+ 1;
		private const byte CODE_ID		= RDATA_ID	+ 2;
		private const byte SUBCODE_ID	= CODE_ID	+ 1;
		private const byte FID_ERROR_ID	= SUBCODE_ID+ 1;
		private const byte DATASIZE_ID	= FID_ERROR_ID+ 2;
		/// <summary>
		/// The payload starts at 14, which equals PROTOCOL_CONSTANT.HEADER_SIZE; the size check
		/// below depends on the two staying equal.
		/// </summary>
		private const byte DATA_ID		= DATASIZE_ID+ 2;

		/// <summary>
		/// decode message input string into FMP_message structure header part.
		/// </summary>
		/// <param name="fmp_Message">input string to decode</param>
		internal static FMP_Message DecodeMessageHeaderFormNative (byte[] fmp_Message)
		{
			FMP_Message final_message = new FMP_Message ();

			// Check message receive, length
			if (fmp_Message.Length != 0)
			{
				if (fmp_Message.Length >= PROTOCOL_CONSTANT.HEADER_SIZE)
				{
					// Message from rx buffer reciv, decode it
					// Client id
                    final_message.fmp_header.u16ClientId = Utilities.FromByteTo16(fmp_Message[CLIENTID_ID], fmp_Message[CLIENTID_ID+ 1]);
					// squence number
                    final_message.fmp_header.u08SeqId = fmp_Message[SEQ_ID];
					// ack squence number
                    final_message.fmp_header.u08AckId = fmp_Message[ACK_ID];
                    // Code byte layout: bit 7 marks a response, bits 7 and 6 together mark an
                    // error, and the low six bits hold the function. For example, 0xC4 decodes as
                    // response, error, code 4, and 0x84 as response, no error, code 4.
                    UInt16 u16Code = fmp_Message[CODE_ID];
                    final_message.fmp_header.isResponse = ((u16Code & 0x80) == 0x80);
                    final_message.fmp_header.isError = ((u16Code & 0xC0) == 0xC0);
                    final_message.fmp_header.u08Code = (byte)(u16Code & 0x3F);
					// command id
                    final_message.fmp_header.u08SubCode = fmp_Message[SUBCODE_ID];
					// fid or error id
                    UInt16 u16Error = Utilities.FromByteTo16(fmp_Message[FID_ERROR_ID], fmp_Message[FID_ERROR_ID+ 1]);
                    // Bytes 10 and 11 form one word: the error code in a response, the identifier
                    // in a request.
                    if (final_message.fmp_header.isResponse)
                        final_message.fmp_header.u16Error = u16Error;
                    else
                        final_message.fmp_header.EID = u16Error;
					// data part size
                    final_message.u16MessageDataSize = Utilities.FromByteTo16(fmp_Message[DATASIZE_ID], fmp_Message[DATASIZE_ID + 1]);
					// check data size

                    if (final_message.u16MessageDataSize != fmp_Message.Length - PROTOCOL_CONSTANT.HEADER_SIZE)
                    {
                        // The declared size must exactly equal the number of bytes after the
                        // header. On a mismatch tu08MessageData stays null, so callers must check
                        // isError before using it.
                        final_message.fmp_header.u16Error = ERROR_CODES.MESSAGE_INV_LGTH;
                        final_message.fmp_header.isError = true;
                    }
                    else
                    {
                        final_message.tu08MessageData = new byte[final_message.u16MessageDataSize];
						// fill data table from input string
                        Array.Copy(fmp_Message, DATA_ID, final_message.tu08MessageData, 0, final_message.u16MessageDataSize);
                    }


				}
				else
				{
                    final_message.fmp_header.u16Error = ERROR_CODES.FRAME_INV_LGTH;
                    final_message.fmp_header.isError = true;
				}
			}
			else
			{
                final_message.fmp_header.u16Error = ERROR_CODES.FRAME_IN_TO;
                final_message.fmp_header.isError = true;
			}
			
			// check receive result
            if (final_message.fmp_header.isError)
			{
				log.Debug("\t\t\tError - context: " + string.Format("{0:X}", final_message.fmp_header.u16Error));
				log.Debug("\t\t\t\tbuffer - " + BitConverter.ToString(fmp_Message));
			}
            return final_message;
		}



		public static byte[] EncodeMessageInNativeFormat (FMP_Message currentMessage)
		{
            UInt16 u16SecondWord;
            // The frame length comes from the actual payload array, but u16MessageDataSize is
            // written as given, not recomputed. The caller must keep it equal to the array length,
            // or the receiver's size check fails.
            int nb_data = (currentMessage.tu08MessageData != null) ? currentMessage.tu08MessageData.Length : 0;
            nb_data = nb_data + PROTOCOL_CONSTANT.HEADER_SIZE;
    		byte[] frame = new byte[nb_data];
            frame[CLIENTID_ID] = Utilities.GetMostSignificantByte(currentMessage.fmp_header.u16ClientId);
            frame[CLIENTID_ID + 1] = Utilities.GetLeastSignificantByte(currentMessage.fmp_header.u16ClientId);
            frame[SEQ_ID] = currentMessage.fmp_header.u08SeqId;
            frame[ACK_ID] = currentMessage.fmp_header.u08AckId;
            byte u08Code = currentMessage.fmp_header.u08Code;
            if (currentMessage.fmp_header.isResponse)
            {
                // Adding 0xC0 for an error also sets the response bit, so an error frame decodes
                // as a response. The second word is still chosen from isResponse.
                u08Code |= 0x80;
                u16SecondWord = currentMessage.fmp_header.u16Error;
            }
            else
            {
                u16SecondWord = currentMessage.fmp_header.EID;
            }
            if (currentMessage.fmp_header.isError)
                u08Code |= 0xC0;
            frame[RDATA_ID] = 0;
            frame[RDATA_ID + 1] = 0;
            frame[CODE_ID] = u08Code;
            frame[SUBCODE_ID] = currentMessage.fmp_header.u08SubCode;
            frame[FID_ERROR_ID] = Utilities.GetMostSignificantByte(u16SecondWord);
            frame[FID_ERROR_ID + 1] = Utilities.GetLeastSignificantByte(u16SecondWord);
            frame[DATASIZE_ID] = Utilities.GetMostSignificantByte(currentMessage.u16MessageDataSize);
            frame[DATASIZE_ID + 1] = Utilities.GetLeastSignificantByte(currentMessage.u16MessageDataSize);
            if(currentMessage.tu08MessageData != null)
                Array.Copy(currentMessage.tu08MessageData, 0, frame, DATA_ID, currentMessage.tu08MessageData.Length);
			return frame;
		}
    }
}
