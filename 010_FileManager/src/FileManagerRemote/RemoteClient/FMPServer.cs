/*
 * Serves the remote file-manager protocol on the receiving side: ProcessRequest decodes a raw
 * request buffer and checks it. It then either negotiates a new client session or dispatches the
 * request to a FileRemClient service chosen by the header code, and finally encodes a response
 * buffer. Sessions live in a dictionary keyed by client id; negotiation adds them and a per-client
 * timer callback removes them. Every request other than negotiation must carry an id returned by
 * an earlier negotiation. A repeated sequence id returns the stored result of the previous
 * transaction instead of running the service again.
 */
using System.Collections.Generic;
using FileManager.FileManagerRemote.Interface;
using FileManagerProtocol;
using FileManager.FileManager;

namespace FileManager.FileManagerRemote.RemoteClient
{
    public class FMPServer : IFMPServices
    {
        /// <summary>
        /// Holds the service handlers; built from the redirector passed to the constructor and
        /// shared by every client session.
        /// </summary>
        private readonly FileRemClient remoteClient;

        /// <summary>
        /// Live sessions keyed by the id each Server_Client carries; filled only by
        /// ProcessNegotiateService.
        /// </summary>
        private readonly Dictionary<ushort, Server_Client> dicoClients;
        /// <summary>
        /// Dispatch table from header code to handler; a code missing here yields
        /// CMD_FM_IMPLEMENTATION_ERR rather than an exception.
        /// </summary>
        private readonly Dictionary<byte, FileRemClient.ExecuteService> dicoFMPServices;

        /// <summary>
        /// Sequence id stamped on every response. It starts at 128 and moves only after a request
        /// from a registered client: 128 becomes 129, which wraps to 0, so from then on it cycles 0
        /// to 127.
        /// </summary>
        private byte u08SeqId = 128;

        internal FMPServer(FM_Redirector fm_Redirector)
        {
            remoteClient = new FileRemClient(fm_Redirector);

            // FMP_OPEN_NEG is not in this table; ProcessRequest tests for it before the lookup
            // because it runs without a registered client.
            dicoFMPServices = new Dictionary<byte, FileRemClient.ExecuteService>
                    {
                        { (byte)FMImplementation.FMP_OPEN_OW, remoteClient.IFMP_OpenService },
                        { (byte)FMImplementation.FMP_CLOSE_OW, remoteClient.IFMP_CloseService },
                        { (byte)FMImplementation.FMP_READ_OW, remoteClient.IFMP_ReadService },
                        { (byte)FMImplementation.FMP_WRITE_OW, remoteClient.IFMP_WriteService },
                        { (byte)FMImplementation.FMP_ENTRISE_OPE_OW, remoteClient.IFMP_EntriesOpeService },
                        { (byte)FMImplementation.FMP_STATUS_OW, remoteClient.IFMP_StatusService }
                    } ;

            dicoClients = new Dictionary<ushort, Server_Client>();
        }

        /// <summary>
        /// Dictionary.Remove returns false, without throwing, when the id is not registered.
        /// </summary>
        private bool UnregisterClient(ushort u16ClientId)
        {
            return dicoClients.Remove(u16ClientId);
        }

        public byte[] ProcessRequest(byte[] FMBuffer)
        {
            var isResultOk = false;
            var isSameSeqNum = true;

            Server_Client callingClient;
            // Default message used when the buffer is too short, so the response still encodes
            // with a zeroed header and empty data.
            FMP_Message fmp_message = new FMP_Message
            {
                fmp_header =
                {
                    u16ClientId = 0,
                    u08SeqId = 0,
                    u08Code = 0,
                    u08SubCode = 0
                },
                tu08MessageData = new byte[0],
                u16MessageDataSize = 0
            };

            ushort u16ErrorCode = 0;

            // Buffers shorter than 14 bytes are not decoded; the response then acks sequence 0 and
            // carries error 0x8081.
            if (FMBuffer.Length >= 14)
            {
                fmp_message = ProtocolSerializer.DecodeMessageFromNativeFormat(FMBuffer);

                isResultOk = true;

                if (fmp_message.tu08MessageData != null)
                {
                    // The declared size must match the actual payload length; a mismatch is
                    // rejected before any session lookup or dispatch.
                    if (fmp_message.tu08MessageData.Length != fmp_message.u16MessageDataSize)
                    {
                        u16ErrorCode = (ushort)CmdResultCode.CMD_BAD_PARAMETER;
                        isResultOk = false;
                    }
                    else
                    {
                        if (fmp_message.fmp_header.u08Code == (byte)FMImplementation.FMP_OPEN_NEG)
                        {
                            // Passed by ref so the negotiation reply replaces the request payload;
                            // on failure the request payload is echoed back unchanged.
                            isResultOk = ProcessNegotiateService(
                                ref fmp_message.tu08MessageData,
                                ref u16ErrorCode);
                        }
                        else
                        {
                            if (dicoClients.ContainsKey(fmp_message.fmp_header.u16ClientId))
                            {
                                callingClient = dicoClients[fmp_message.fmp_header.u16ClientId];
                                // Held until UnlockClient below, covering the sequence check, the
                                // service call and the copy of curTrans into the response.
                                callingClient.LockClient();

                                // A value of 128 on either side means there is no sequence to
                                // compare, so the request always runs. Otherwise isSameSeqNum ends
                                // up true when the ids differ: with 5 stored, an incoming 6 runs
                                // the service, while an incoming 5 skips it and the response
                                // repeats the previous curTrans result and data.
                                if(callingClient.curTrans.u08SeqId != 128
                                   && fmp_message.fmp_header.u08SeqId != 128)
                                    unchecked
                                    {
                                        isSameSeqNum = !(callingClient.curTrans.u08SeqId ==
                                                         fmp_message.fmp_header.u08SeqId);
                                    }
                                // Stored even for a repeat, so the next request is compared
                                // against this id.
                                callingClient.curTrans.u08SeqId    = fmp_message.fmp_header.u08SeqId;

                                callingClient.curTrans.isTransOK = true;

                                if (isSameSeqNum)
                                {
                                    // Clears the previous result first; a service that sets
                                    // nothing leaves a success reply with no data.
                                    callingClient.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_NO_ERR;
                                    callingClient.curTrans.tu08Data = null;
                                    callingClient.curTrans.u16DataSize = 0;
                                    // The handler reports through callingClient.curTrans, which is
                                    // read back right after.
                                    if (dicoFMPServices.ContainsKey(fmp_message.fmp_header.u08Code))
                                        dicoFMPServices[fmp_message.fmp_header.u08Code]
                                            .Invoke(callingClient, fmp_message);
                                    else
                                    {
                                        callingClient.curTrans.u16TransRes =
                                            (ushort)CmdResultCode.CMD_FM_IMPLEMENTATION_ERR;
                                        callingClient.curTrans.isTransOK = false;
                                    }
                                }

                                // Built from curTrans in both branches, which is what lets a
                                // repeated request get its earlier answer.
                                isResultOk = callingClient.curTrans.isTransOK;
                                u16ErrorCode = callingClient.curTrans.u16TransRes;
                                fmp_message.tu08MessageData = callingClient.curTrans.tu08Data;
                                fmp_message.u16MessageDataSize = callingClient.curTrans.u16DataSize;

                                u08SeqId++;
                                if (u08SeqId >= 128)
                                    u08SeqId = 0;

                                callingClient.UnlockClient();
                            }
                            else
                            {
                                u16ErrorCode = (ushort)CmdResultCode.CMD_FM_BAD_CLIENT_ID;
                                isResultOk = false;
                            }
                        }
                    }
                }
            }
            else
            {
                u16ErrorCode = 0x8081;
            }

            // The response acks the request's sequence id and carries the server's own counter in
            // u08SeqId; for a short buffer the ack is the default 0.
            fmp_message.fmp_header.u08AckId = fmp_message.fmp_header.u08SeqId;
            fmp_message.fmp_header.u08SeqId = u08SeqId;
            fmp_message.fmp_header.u16Error = u16ErrorCode; 
            fmp_message.fmp_header.isError = !isResultOk;
            fmp_message.fmp_header.isResponse = true;

            return ProtocolSerializer.EncodeMessageInNativeFormat(fmp_message);
        }
        
        /// <summary>
        /// Handles FMP_OPEN_NEG. It reads an 8-byte request of major, minor and then three 16-bit
        /// values, each passed to FromByteTo16 as most then least significant byte. It then
        /// registers a new Server_Client and replaces the payload with an 8-byte reply. Returns
        /// false with an error code on a wrong length or a major version other than 1.
        /// </summary>
        private bool ProcessNegotiateService(
            ref byte[] tu08MessageData,
            ref ushort u16ErrorCode)
        {
            ushort u16TempOffset = 0;
            ushort u16AlivedElapsed = 0;
            byte u08Major = 0;
            byte u08Minor = 0;

            var isResultOk = tu08MessageData.Length == 8;

            if (isResultOk)
            {
                u08Major = tu08MessageData[u16TempOffset++];
                u08Minor = tu08MessageData[u16TempOffset++];

                // Only major 1 is accepted; any minor is lowered to 0, so a request for 1.3 is
                // answered as 1.0 and the client is created with version (1 << 8) + 0 = 256.
                if (u08Major == 1)
                {
                    if (u08Minor > 0)
                        u08Minor = 0;
                }
                else
                {
                    u16ErrorCode = (ushort)CmdResultCode.CMD_VERSION_NOT_SUPPORTED;
                    isResultOk = false;
                }
            }
            else
            {
                u16ErrorCode = 0x8081;
                return false;
            }

            if (isResultOk)
            {
                var msb = tu08MessageData[u16TempOffset++];
                var lsb = tu08MessageData[u16TempOffset++];
                
                var u16TxMaxMessage = Utilities.FromByteTo16(msb, lsb);
                // Example: a requested 256 is answered as 228; smaller values pass through.
                if (u16TxMaxMessage > 228)
                    u16TxMaxMessage = 228;
                var i16InactivityMaxDuration =
                    (short)Utilities.FromByteTo16(tu08MessageData[u16TempOffset++],
                        tu08MessageData[u16TempOffset++]);
                // Positive values are clamped to 500..20000, so 100 becomes 500 and 30000 becomes
                // 20000. Zero and negative values, such as raw 0xFFFF cast to -1, are kept as
                // sent.
                if (i16InactivityMaxDuration > 0)
                {
                    if (i16InactivityMaxDuration > 20000)
                        i16InactivityMaxDuration = 20000;
                    else if (i16InactivityMaxDuration < 500)
                        i16InactivityMaxDuration = 500;
                }
                // Passed to the new client but not echoed in the reply.
                u16AlivedElapsed = Utilities.FromByteTo16(tu08MessageData[u16TempOffset++],
                        tu08MessageData[u16TempOffset++]);
                
                // OnClientTimerElapsed is handed to the session so it can remove itself from
                // dicoClients.
                var newClient = new Server_Client(
                                       (ushort)((u08Major << 8) + u08Minor),
                                       u16TxMaxMessage,
                                       i16InactivityMaxDuration,
                                       u16AlivedElapsed,
                                       OnClientTimerElapsed);

                // Dictionary.Add throws if a session with the same id is already registered.
                dicoClients.Add(newClient.u16ClientId, newClient);

                u16TempOffset = 0;
                // 2 + 2*3 = 8 bytes: major, minor, then max message size, inactivity duration and
                // the new client id, each most significant byte first.
                tu08MessageData = new byte[sizeof(byte) * 2
                            + sizeof(ushort) * 3];
                
                tu08MessageData[u16TempOffset++] = u08Major;
                tu08MessageData[u16TempOffset++] = u08Minor;
                tu08MessageData[u16TempOffset++] = Utilities.GetMostSignificantByte(u16TxMaxMessage);
                tu08MessageData[u16TempOffset++] = Utilities.GetLeastSignificantByte(u16TxMaxMessage);
                tu08MessageData[u16TempOffset++] = Utilities.GetMostSignificantByte((ushort)i16InactivityMaxDuration);
                tu08MessageData[u16TempOffset++] = Utilities.GetLeastSignificantByte((ushort)i16InactivityMaxDuration);
                tu08MessageData[u16TempOffset++] = Utilities.GetMostSignificantByte(newClient.u16ClientId);
                tu08MessageData[u16TempOffset] = Utilities.GetLeastSignificantByte(newClient.u16ClientId);

                u16ErrorCode = (ushort)CmdResultCode.CMD_NO_ERR;
            }

            return isResultOk;
        }

        /// <summary>
        /// Called through the callback given to each Server_Client: closes the client's open
        /// entries, then drops the session so later requests with its id get CMD_FM_BAD_CLIENT_ID.
        /// </summary>
        private void OnClientTimerElapsed(Server_Client client)
        {
            client.CloseAllEntries();
            dicoClients.Remove(client.u16ClientId);
        }
    }
}
