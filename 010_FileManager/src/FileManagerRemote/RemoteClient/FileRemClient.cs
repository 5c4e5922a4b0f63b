/*
 * Serves decoded file-protocol requests for one connected client by turning each request kind into
 * calls on an FM_Redirector. An open request creates a handle and stores it in the client's
 * thEntry table under a random ushort EID. Close, read, write and status requests look that entry
 * up by the EID in the message header, so an open must come before them, and a successful close
 * removes the entry. Each service records its outcome in client.curTrans and returns isTransOK;
 * open, read and write also encode a response into tu08Data and set u16DataSize. Read and write
 * keep each entry's u32EntryIndex in step with the bytes or items they move.
 */
using System;
using FileManager.FileManagerRemote.Interface;
using FileManagerProtocol;
using System.Text;
using FileManager.FileManagerRemote.Utils;
using FileManager.FileManager;
using FileManager.ProvidedObjects;

namespace FileManager.FileManagerRemote.RemoteClient
{
    internal class FileRemClient
    {
        /// <summary>
        /// Matches the signature of the six service methods below: the client whose transaction
        /// state is updated, and the request message.
        /// </summary>
        public delegate bool ExecuteService(
            Server_Client client,
            FMP_Message fmp_Message);

        /// <summary>
        /// Each file-system action the services perform goes through this redirector; it is set
        /// once, in the constructor.
        /// </summary>
        private readonly FM_Redirector _fm_Redirector;

        public FileRemClient(FM_Redirector fmRedirector)
        {
            _fm_Redirector = fmRedirector;
        }

        /// <summary>
        /// Decodes a path and an access mode from the message data, then opens a file or a
        /// directory depending on the subcode. A file entry starts its index at the redirector's
        /// FileTell result, and a directory entry starts at 0.
        /// </summary>
        public bool IFMP_OpenService(Server_Client client, FMP_Message fmp_Message)
        {
            var newEntry = new Server_Client.FMP_Entry { u16EID = 0, hEntry = null,u32EntryIndex = 0};
            // Cleared first so that a failed decode falls through to return false without touching
            // u16TransRes or the response data.
            client.curTrans.isTransOK = false;

            string entryPath = string.Empty,
                   strAccessMode = string.Empty;
            if (ProtocolSerializer.DecodeOpenReqMessagedata( 
                fmp_Message.tu08MessageData, 
                ref entryPath, 
                ref strAccessMode))
            {
                switch (fmp_Message.fmp_header.u08SubCode)
                {
                    case (byte)OpenReqSubCode.OPEN_OW_SUB_CODE_FILE:
                        newEntry.hEntry = _fm_Redirector.FileOpen(entryPath, strAccessMode);
                        newEntry.isFileEntry = true;
                        newEntry.u32EntryIndex = (uint)_fm_Redirector.FileTell(newEntry.hEntry);
                        break;
                    case (byte)OpenReqSubCode.OPEN_OW_SUB_CODE_DIRECTORY:
                        newEntry.hEntry = _fm_Redirector.OpenDir(entryPath);
                        newEntry.isFileEntry = false;
                        break;
                    default:
                        client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ILLEGAL_CMD;
                        client.curTrans.isTransOK = false;
                        return client.curTrans.isTransOK;
                }

                // Only a non-null handle is registered; otherwise no table entry is made and the
                // response below still carries EID 0.
                if (newEntry.hEntry != null)
                {
                    // This random value becomes the key that later requests put in their header
                    // EID.
                    newEntry.u16EID = Utils.Utils.GenerateRand();
                    client.thEntry.Add(newEntry.u16EID, newEntry);
                }

                // Sized for a ushort EID plus a uint index: 2 + 4 = 6 bytes.
                client.curTrans.u16DataSize = (ushort)(sizeof(ushort) + sizeof(uint));

                // From here isTransOK reflects only whether encoding succeeded, even when the
                // handle was null.
                client.curTrans.isTransOK = ProtocolSerializer.EncodeOpenRespMessageData(
                                                                   newEntry.u16EID,
                                                                   newEntry.u32EntryIndex,
                                                                   ref client.curTrans.tu08Data);
            }
            
            return client.curTrans.isTransOK;
        }

        /// <summary>
        /// Closes the entry named by the header EID, and the subcode must match the entry's stored
        /// type (file or directory). The redirector's return code becomes u16TransRes while
        /// isTransOK stays true, so a close that the redirector rejects still returns true; callers
        /// must check u16TransRes.
        /// </summary>
        public bool IFMP_CloseService(Server_Client client, FMP_Message fmp_Message)
        {
            if (client.thEntry.ContainsKey(fmp_Message.fmp_header.EID))
            {
                client.curTrans.isTransOK = true;

                var Entry = client.thEntry[fmp_Message.fmp_header.EID];

                // An entry that is registered but has a null handle is reported as
                // CMD_ENTRY_INVALID, the same as an unknown EID.
                if (Entry.hEntry != null)
                {
                    switch (fmp_Message.fmp_header.u08SubCode)
                    {
                        case (byte)CloseReqSubCode.CLOSE_REQUEST_ENTRY_TYPE_FILE:
                            if (Entry.isFileEntry)
                            {
                                client.curTrans.u16TransRes = _fm_Redirector.FileClose(Entry.hEntry);
                            }
                            else
                            {
                                client.curTrans.isTransOK = false;
                                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                            }
                            break;
                        case (byte)CloseReqSubCode.CLOSE_REQUEST_ENTRY_TYPE_DIRECTORY:
                            if (!Entry.isFileEntry)
                            {
                                
                                client.curTrans.u16TransRes = _fm_Redirector.CloseDir(Entry.hEntry);
                            }
                            else
                            {
                                client.curTrans.isTransOK = false;
                                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                            }
                            break;
                        default:
                            client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ILLEGAL_CMD;
                            client.curTrans.isTransOK = false;
                            break;
                    }
                }
                else
                {
                    client.curTrans.isTransOK = false;
                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
                }

                // The entry is dropped only on a CMD_NO_ERR result, so after a failed or
                // mismatched close the EID stays in the table and can be closed again.
                if (client.curTrans.u16TransRes == (byte)CmdResultCode.CMD_NO_ERR)
                {
                    client.thEntry.Remove(fmp_Message.fmp_header.EID);
                }
            }
            else
            {
                client.curTrans.isTransOK = false;
                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
            }

            return client.curTrans.isTransOK;
        }

        /// <summary>
        /// Handles three read kinds on an open entry: file bytes, the next directory item, or the
        /// file's current position. A file read proceeds from the handle's current position.
        /// </summary>
        public bool IFMP_ReadService(Server_Client client, FMP_Message fmp_Message)
        {
            if (client.thEntry.ContainsKey(fmp_Message.fmp_header.EID))
            {
                client.curTrans.isTransOK = true;
                var Entry = client.thEntry[fmp_Message.fmp_header.EID];

                if (Entry.hEntry != null)
                {
                    ushort u16MaxByteToRead = 0;
                    uint u32PositionToRead = 0;
                    if (ProtocolSerializer.DecodeReadReqMessageData(
                        fmp_Message.tu08MessageData,
                        ref u16MaxByteToRead,
                        ref u32PositionToRead))
                    {
                        ushort byteRead = 0;
                        object _objBuffToWrite = null;
                        FS_Find_Data find_Data = new FS_Find_Data();

                        switch (fmp_Message.fmp_header.u08SubCode)
                        {
                            case (byte)ReadReqSubCode.READ_REQ_SUB_CODE_FILE:

                                if (Entry.isFileEntry)
                                {
                                    // Reads up to u16MaxByteToRead items of size 1, so byteRead is
                                    // a byte count; the redirector supplies the buffer through the
                                    // ref object.
                                    byteRead = _fm_Redirector.FileRead(
                                                ref _objBuffToWrite,
                                                1,
                                                u16MaxByteToRead,
                                                Entry.hEntry);
                                    // Example: an index of 100 with 32 bytes read gives 132, which
                                    // the response reports.
                                    Entry.u32EntryIndex += byteRead;
                                }
                                else
                                {
                                    client.curTrans.isTransOK = false;
                                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                                }
                           break;
                            case (byte)ReadReqSubCode.READ_REQ_SUB_CODE_DIRECTORY:
                                if (!Entry.isFileEntry)
                                {
                                    client.curTrans.u16TransRes = _fm_Redirector.ReadDir(Entry.hEntry, ref find_Data);
                                    
                                    // No name means ReadDir gave no item, so an empty payload is
                                    // sent and the index does not move.
                                    if(string.IsNullOrEmpty(find_Data.strName))
                                    {
                                        _objBuffToWrite = new byte[0];
                                    }
                                    else
                                    {
                                        _objBuffToWrite = SerilaizeFS_Find_Data(find_Data);
                                        // For a directory entry the index counts the items listed
                                        // so far.
                                        Entry.u32EntryIndex++;
                                    }
                                }
                                else
                                {
                                    client.curTrans.isTransOK = false;
                                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                                }
                                break;

                            // Resyncs the stored index with the handle's real position and replies
                            // with an empty payload, so the response carries only that index.
                            case (byte)ReadReqSubCode.READ_REQ_SUB_CODE_GET_POSITION:
                                if (Entry.isFileEntry)
                                {
                                    Entry.u32EntryIndex = (uint)_fm_Redirector.FileTell(Entry.hEntry);
                                    _objBuffToWrite = new byte[0];
                                }
                                else
                                {
                                    client.curTrans.isTransOK = false;
                                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                                }
                                break;
                            default:
                                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ILLEGAL_CMD;
                                client.curTrans.isTransOK = false;
                                break;
                        }
                        // Writes the updated entry back into the table so the new index is kept
                        // for the next request.
                        client.thEntry[fmp_Message.fmp_header.EID] = Entry;

                        // Only a byte[] payload is encoded; on a type mismatch or an illegal
                        // subcode the buffer is still null, so tu08Data and u16DataSize keep their
                        // previous values.
                        if (_objBuffToWrite is byte[] buffToWrite)
                        {
                            client.curTrans.isTransOK = ProtocolSerializer.EncodeReadRspMessageData(
                                                                                Entry.u32EntryIndex,
                                                                                buffToWrite,
                                                                                ref client.curTrans.tu08Data);
                            client.curTrans.u16DataSize = (ushort)client.curTrans.tu08Data.Length;
                        }
                    }
                    else
                    {
                        client.curTrans.isTransOK = false;
                        client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_BAD_PARAMETER;
                    }
                }
                else
                {
                    client.curTrans.isTransOK = false;
                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
                }
            }
            else
            {
                client.curTrans.isTransOK = false;
                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
            }

            return client.curTrans.isTransOK;
        }

        /// <summary>
        /// Decodes a position and a data buffer, then either writes the buffer to a file entry or
        /// seeks, depending on the subcode. Unlike read, once decoding succeeds a response holding
        /// the index and the byte count is encoded on every path, failures included.
        /// </summary>
        public bool IFMP_WriteService(Server_Client client, FMP_Message fmp_Message)
        {
            if (client.thEntry.ContainsKey(fmp_Message.fmp_header.EID))
            {
                client.curTrans.isTransOK = true;
                
                var Entry = client.thEntry[fmp_Message.fmp_header.EID];

                if (Entry.hEntry != null)
                {
                    uint u32Position = 0;
                    byte[] u08Buff = null;
                    if (ProtocolSerializer.DecodeWriteReqMessageData(
                        fmp_Message.tu08MessageData,
                        ref u32Position,
                        ref u08Buff))
                    {
                        ushort byteWrited = 0;

                        // A decoded but null buffer is rejected with result code 0x8080 below; the
                        // response is still encoded, with zero bytes written.
                        if (u08Buff != null)
                        {
                            switch (fmp_Message.fmp_header.u08SubCode)
                            {
                                case (byte)WriteReqSubCode.WRITE_REQ_SUB_CODE_FILE:
                                    if (Entry.isFileEntry)
                                    {
                                        // Size 1 with a count equal to the buffer length cast to
                                        // ushort, so lengths above 65535 wrap around.
                                        byteWrited = _fm_Redirector.FileWrite(
                                            u08Buff,
                                            1,
                                            (ushort)u08Buff.Length,
                                            Entry.hEntry);
                                        Entry.u32EntryIndex += byteWrited;
                                    }
                                    else
                                    {
                                        client.curTrans.isTransOK = false;
                                        client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                                    }
                                    break;
                                case (byte)WriteReqSubCode.WRITE_REQ_SUB_CODE_SEEK:
                                    // The seek payload needs at least six bytes, four for the
                                    // offset and then two for the origin; fewer throws
                                    // IndexOutOfRangeException. The offset is cast to int, so
                                    // 0xFFFFFFFF becomes -1.
                                    var offsetToSeek = Utilities.FromByteTo32(u08Buff[0], u08Buff[1], u08Buff[2], u08Buff[3]);
                                    var origin = Utilities.FromByteTo16(u08Buff[4], u08Buff[5]);

                                    // The seek result goes straight to u16TransRes and the stored
                                    // index is left as it is; the get-position read subcode
                                    // resyncs it.
                                    client.curTrans.u16TransRes = _fm_Redirector.FileSeek(Entry.hEntry, (int)offsetToSeek, origin);
                                    
                                    break;
                                default:
                                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ILLEGAL_CMD;
                                    client.curTrans.isTransOK = false;
                                    break;
                            }
                        }
                        else
                        {
                            client.curTrans.u16TransRes = 0x8080;
                            client.curTrans.isTransOK = false;
                        }

                        client.thEntry[fmp_Message.fmp_header.EID] = Entry;
                        // The &= keeps any earlier failure, so the result is true only if the
                        // request and the encoding both succeeded; byteWrited is 0 for a seek and
                        // for rejected requests.
                        client.curTrans.isTransOK &= ProtocolSerializer.EncodeWriteRspMessageData(
                                                                            Entry.u32EntryIndex,
                                                                            byteWrited,
                                                                            ref client.curTrans.tu08Data);
                        client.curTrans.u16DataSize = (ushort)client.curTrans.tu08Data.Length;
                    }
                    else
                    {
                        client.curTrans.isTransOK = false;
                        client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_BAD_PARAMETER;
                    }
                }
                else
                {
                    client.curTrans.isTransOK = false;
                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
                }
            }
            else
            {
                client.curTrans.isTransOK = false;
                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
            }

            return client.curTrans.isTransOK;
        }

        /// <summary>
        /// Performs path operations that need no open entry, so thEntry is not consulted. The
        /// message data is turned into a string in two Utilities steps. isTransOK stays true
        /// whatever code the redirector returns; only an unknown subcode sets it to false.
        /// </summary>
        public bool IFMP_EntriesOpeService(Server_Client client, FMP_Message fmp_Message)
        {
            client.curTrans.isTransOK = true;

            var entryPath = String.Empty;
            entryPath = Utilities.ConvertBytesTabToStringHex(fmp_Message.tu08MessageData);
            entryPath = Utilities.ConvertBytesTabToString(entryPath);

            switch (fmp_Message.fmp_header.u08SubCode)
            {
                case (byte)EntrysOPeSubCode.SUB_CODE_RENAME:
                    // Rename expects the old and new paths separated by a '\0' character, for
                    // example "a.txt", '\0', "b.txt" gives old "a.txt" and new "b.txt"; with no
                    // separator, Split yields one element and splitPath[1] throws
                    // IndexOutOfRangeException.
                    var delimiter = new char[] { '\0' };
                    var splitPath = entryPath.Split(delimiter);
                    client.curTrans.u16TransRes = _fm_Redirector.Rename(splitPath[0], splitPath[1]);
                    break;
                case (byte)EntrysOPeSubCode.SUB_CODE_REMOVE:
                    client.curTrans.u16TransRes = _fm_Redirector.Remove(entryPath);
                    break;
                case (byte)EntrysOPeSubCode.SUB_CODE_REMOVE_DIR:
                    client.curTrans.u16TransRes = _fm_Redirector.RemoveDir(entryPath);
                    break;
                case (byte)EntrysOPeSubCode.SUB_CODE_MAKE_DIR:
                    client.curTrans.u16TransRes = _fm_Redirector.MakeDir(entryPath);
                    break;
                default:
                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ILLEGAL_CMD;
                    client.curTrans.isTransOK = false;
                    break;
            }

            return client.curTrans.isTransOK;
        }

        /// <summary>
        /// Answers EOF and error queries for file entries only, and a directory entry gets
        /// CMD_ENTRY_TYPE_MISSMATCH. The answer is carried in u16TransRes alone, with no payload
        /// encoded.
        /// </summary>
        public bool IFMP_StatusService(Server_Client client, FMP_Message fmp_Message)
        {
            if (client.thEntry.ContainsKey(fmp_Message.fmp_header.EID))
            {
                client.curTrans.isTransOK = true;

                var Entry = client.thEntry[fmp_Message.fmp_header.EID];

                if (Entry.hEntry != null)
                {
                    if (Entry.isFileEntry)
                    {
                        switch (fmp_Message.fmp_header.u08SubCode)
                        {
                            case (byte)StatutsSubCode.SUB_CODE_EOF:
                                // At end of file the result is EOF_REACH_OUT_OF_RANGE and
                                // otherwise CMD_NO_ERR, while isTransOK stays true in both cases.
                                client.curTrans.u16TransRes = _fm_Redirector.FileEOF(
                                                                        Entry.hEntry) ? 
                                                               (ushort)CmdResultCode.EOF_REACH_OUT_OF_RANGE : 
                                                               (ushort)CmdResultCode.CMD_NO_ERR;
                                break;
                            case (byte)StatutsSubCode.SUB_CODE_ERROR:
                                // The short error value is cast to ushort, so -1 would be sent as
                                // 65535.
                                client.curTrans.u16TransRes = (ushort)_fm_Redirector.FileError(Entry.hEntry);
                                break;
                            default:
                                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ILLEGAL_CMD;
                                client.curTrans.isTransOK = false;
                                break;
                        }
                    }
                    else
                    {
                        client.curTrans.isTransOK = false;
                        client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_TYPE_MISSMATCH;
                    }
                }
                else
                {
                    client.curTrans.isTransOK = false;
                    client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
                }
            }
            else
            {
                client.curTrans.isTransOK = false;
                client.curTrans.u16TransRes = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
            }

            return client.curTrans.isTransOK;
        }

        /// <summary>
        /// Lays out a directory item as seven 4-byte fields in the order Attrib, Size,
        /// DateTimeCreate, DateAccess, DateTimeWr, BlkCnt, BlckSize, followed by the UTF-8 name and
        /// one trailing zero byte. Example: the name "ab" gives 28 + 2 + 1 = 31 bytes, with the
        /// name at offsets 28 and 29 and a 0 at 30. A null name returns 28 zero bytes.
        /// </summary>
        private static byte[] SerilaizeFS_Find_Data(FS_Find_Data find_Data)
        {
            var buffer = new byte[sizeof(int) * 7];

            if (find_Data.strName != null)
            {
                var utf8 = new UTF8Encoding();
                byte[] strName = utf8.GetBytes(find_Data.strName);

                // The extra byte stays zero because new arrays are zero-filled, which ends the
                // name.
                buffer = new byte[(sizeof(int) * 7) + strName.Length + 1];

                var u32Index = 0;

                Fill(buffer, Utilities.From32ToByte(find_Data.info.Attrib), ref u32Index);
                Fill(buffer, Utilities.From32ToByte(find_Data.info.Size), ref u32Index);
                Fill(buffer, Utilities.From32ToByte(find_Data.info.DateTimeCreate), ref u32Index);
                Fill(buffer, Utilities.From32ToByte(find_Data.info.DateAccess), ref u32Index);
                Fill(buffer, Utilities.From32ToByte(find_Data.info.DateTimeWr), ref u32Index);
                Fill(buffer, Utilities.From32ToByte(find_Data.info.BlkCnt), ref u32Index);
                Fill(buffer, Utilities.From32ToByte(find_Data.info.BlckSize), ref u32Index);

                Array.Copy(strName, 0, buffer, sizeof(int) * 7, strName.Length);
            }

            return buffer;
        }

        /// <summary>
        /// Copies the first four bytes of toFill into buffer at i and advances i by four, so
        /// consecutive calls pack the fields back to back; toFill must hold at least four bytes.
        /// </summary>
        private static void Fill(byte[] buffer, byte[] toFill, ref int i)
        {
            for (var index = 0; index < sizeof(uint); index++)
            {
                buffer[i++] = toFill[index];
            }
        }
    }
}
