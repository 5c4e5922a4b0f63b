/*
 * Sends file-manager protocol messages from the client side and keeps the session fields they
 * need: the client id, the sequence and acknowledgement numbers, and the negotiated version, data
 * size and timeout held in an FMP_Client. Every service call goes through ProcessMessage. It
 * stamps the header, serializes the message, hands the frame to the subclass's EncapsulateAndSend
 * and decodes the reply left in the same buffer. The open and entry-operation calls first
 * negotiate a client id when none is held, or when the server answers with error 0x8280, and then
 * resend the request.
 */
using FileManager.FileManagerRemote.Interface;
using System;

namespace FileManager.FileManagerRemote.RemoteServer
{
    public abstract class FMPClient : IFMP
    {
        #region Attributes
        private readonly FileManagerProtocol.FMP_Client fmpClient;
        #endregion

        #region Protected methods

        /// <summary>
        /// Implementations send the frame and leave the reply frame in frame_FMP. ProcessMessage
        /// decodes whatever is left there as the response.
        /// </summary>
        protected abstract void EncapsulateAndSend(ref byte[] frame_FMP);
        protected ushort MaxBufferSize
        {
            get { return fmpClient.u16MaxDataSize; }
            // Only a value above the current size changes it, and the stored size is that value
            // minus 18. For example, setting 300 over a current 100 stores 282, while setting 80
            // leaves 100 untouched.
            set
            {
                if(value > fmpClient.u16MaxDataSize)
                    fmpClient.u16MaxDataSize = (UInt16)(value - 14 - 4);
            }
        }
        #endregion
        #region Members


        /// <summary>
        /// Both counters start at 0x80. After the first reply seqNb goes 0x81, which is at least
        /// 0x80, so it becomes 0; it then counts 0 to 0x7F and wraps back to 0. As a result seqNb
        /// is 0x80 only until the first reply arrives.
        /// </summary>
        byte seqNb = 0x80;
        byte ackNb = 0x80;

        #endregion
        #region Ctor
        protected FMPClient()
        {
            // The arguments are in the order Server_Client passes to the same base: protocol
            // version 256, maximum data size 100, timeout 10000 and requester id 1039. Negotiation
            // overwrites all of these except the requester id.
            fmpClient = new FileManagerProtocol.FMP_Client(256, 
                100, 
                10000, 
                1039 /* Default number*/);
        }
        #endregion
        #region IFMP implementation

        public bool IFMP_OpenService(ref FileManagerProtocol.FMP_Message fmp_Message)
        {
            FileManagerProtocol.FMP_Message fmp_negoMessage = fmp_Message;

            bool isClientIdNull = fmpClient.u16ClientId == 0;
            bool isSuccess = false;

            if (!isClientIdNull)
            {
                isSuccess = ProcessMessage(ref fmp_Message);
                // A failure reply carrying error 0x8280 makes the code drop the client id and
                // negotiate, just as when no id was held.
                isClientIdNull = !isSuccess && fmp_Message.fmp_header.isError && fmp_Message.fmp_header.u16Error == 0x8280;
            }

            if (isClientIdNull)
            {
                fmpClient.u16ClientId = 0;

                if (ProcessNegotiate())
                {
                    // The retry sends the message held in fmp_negoMessage since entry and hands it
                    // back through fmp_Message.
                    isSuccess = ProcessMessage(ref fmp_negoMessage);
                    fmp_Message = fmp_negoMessage;
                }
            }

            return isSuccess;
        }
        public bool IFMP_CloseService(ref FileManagerProtocol.FMP_Message fmp_Message)
        {
            return ProcessMessage(ref fmp_Message);
        }
        public bool IFMP_ReadService(ref FileManagerProtocol.FMP_Message fmp_Message)
        {


            return ProcessMessage(ref fmp_Message);
        }
        public bool IFMP_WriteService(ref FileManagerProtocol.FMP_Message fmp_Message)
        {
            return ProcessMessage(ref fmp_Message);
        }
        public bool IFMP_EntriesOpeService(ref FileManagerProtocol.FMP_Message fmp_Message)
        {
            FileManagerProtocol.FMP_Message fmp_negoMessage = fmp_Message;

            bool isClientIdNull = fmpClient.u16ClientId == 0;
            bool isSuccess = false;

            if (!isClientIdNull)
            {
                isSuccess = ProcessMessage(ref fmp_Message);
                isClientIdNull = !isSuccess && fmp_Message.fmp_header.isError && fmp_Message.fmp_header.u16Error == 0x8280;
            }

            if (isClientIdNull)
            {
                fmpClient.u16ClientId = 0;

                if (ProcessNegotiate())
                {
                    isSuccess = ProcessMessage(ref fmp_negoMessage);
                    fmp_Message = fmp_negoMessage;
                }
            }

            return isSuccess;
        }
        public bool IFMP_StatusService(ref FileManagerProtocol.FMP_Message fmp_Message)
        {
            return ProcessMessage(ref fmp_Message);
        }
        public UInt16 IFMP_GetMaxBufferSize()
        {
            return MaxBufferSize;
        }
        #endregion

        #region private methods

        private bool ProcessMessage(ref FileManagerProtocol.FMP_Message fmp_Message)
        {
            // Locking the instance keeps concurrent service calls from interleaving the header
            // stamping, the send and the counter updates.
            lock (this)
            {
                fmp_Message.fmp_header.u08SeqId = this.seqNb;
                fmp_Message.fmp_header.u08AckId = this.ackNb;
                fmp_Message.fmp_header.u16ClientId = fmpClient.u16ClientId;
                byte[] toSend = FileManagerProtocol.ProtocolSerializer.EncodeMessageInNativeFormat(fmp_Message);

                EncapsulateAndSend(ref toSend);

                fmp_Message = FileManagerProtocol.ProtocolSerializer.DecodeMessageFromNativeFormat(toSend);

                // The counters advance only when the subclass left a reply buffer. ackNb then
                // echoes the reply's sequence id on the next message.
                if (toSend != null)
                {
                    seqNb++;
                    if (seqNb >= 0x80) seqNb = 0;

                    ackNb = fmp_Message.fmp_header.u08SeqId;
                }

                return fmp_Message.fmp_header.isResponse & !fmp_Message.fmp_header.isError;
            }
        }
        private bool ProcessNegotiate()
        {
            bool result = false;

            byte[] negoData = new byte[8];
            FileManagerProtocol.ProtocolSerializer.EncodeNegotiateMessageData(fmpClient.u16VProt, 
                fmpClient.u16MaxDataSize, 
                (UInt16)fmpClient.s16Timeout, 
                fmpClient.u16ReqId, 
                ref negoData);

            // Code 1 is the negotiation request. It goes out with the client id currently held,
            // which both callers set to 0 first.
            FileManagerProtocol.FMP_Message fmp_NegoMessage = new FileManagerProtocol.FMP_Message { fmp_header = { u08Code = 1 }, tu08MessageData = negoData, u16MessageDataSize = 8 };

            if (ProcessMessage(ref fmp_NegoMessage))
            {
                if (fmp_NegoMessage.fmp_header.u16Error == 0)
                {
                    FileManagerProtocol.ProtocolSerializer.DeoceNegotiateMessageData(fmp_NegoMessage.tu08MessageData, 
                        ref fmpClient.u16ClientId, 
                        ref fmpClient.u16VProt, 
                        ref fmpClient.u16MaxDataSize, 
                        ref fmpClient.s16Timeout);

                    // Decoding overwrites the client id, version, data size and timeout with the
                    // server's values. Negotiation counts as done only if the new client id is
                    // non-zero.
                    result = fmpClient.u16ClientId != 0;
                }
            }

            return result;
        }
        #endregion
    }
}
