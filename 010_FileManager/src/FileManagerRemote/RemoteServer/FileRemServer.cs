/*
 * Implements file server operations on top of a remote protocol link. Each public call becomes one
 * or more request messages sent through the IFMP component. The message code picks the service (2
 * open, 3 close, 4 read, 5 write, 6 entry operation, 7 status), and the subcode picks a file or a
 * directory. Private helpers build the message, call the matching IFMP service and decode the
 * reply into the entry id, index and error passed by ref. Files and directories are tracked
 * through HandleFID and HandleDID objects whose index and error fields are updated in place.
 * Transfers are split into packets no larger than IFMP_GetMaxBufferSize.
 */
using FileManager.FileManagerRemote.Interface;
using FileManager.ProvidedObjects;
using FileManagerProtocol;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using UtilsUC;

namespace FileManager.FileManagerRemote.RemoteServer
{
    public class FileRemServer : RequiredInterfaces.IFileServer
    {
        #region Events
        /// <summary>
        /// Raised during the whole-file read with the bytes copied so far and the size taken from
        /// the directory listing.
        /// </summary>
        public event UpdateCmdProgress onUpdateCmdProgress;
        #endregion

        #region Attributs
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IFMP _fmp_remSrv;
        #endregion

        #region Methods

        /// <summary>
        /// The IFMP component carries every request. The constructor only stores it and logs its
        /// maximum buffer size.
        /// </summary>
        public FileRemServer(IFMP FMP_remSrv)
        {
            Debug.WriteLine("\nFileRemServer initialized\n");
            Debug.Assert(FMP_remSrv != null);
            _fmp_remSrv = FMP_remSrv;

            Debug.WriteLine("\nFileRemServer connected to IFMP component. Max buffer size in use : " + _fmp_remSrv.IFMP_GetMaxBufferSize());
        }

        /// <summary>
        /// Returns null both when the exchange fails and when the server answers with FID 0, which
        /// the code reports as an unknown path. Only a non-zero FID yields a handle, which carries
        /// that FID and the index returned.
        /// </summary>
        public Handle FileOpen(string strFilePath, string strAccessMode)
        {
            HandleFID fileHdle = null;

            UInt16 result = 0;
            UInt16 FID = 0;
            UInt32 index = 0;

            if (OpenEntry(strFilePath, strAccessMode, 1, ref FID, ref index, ref result))
            {
                if (FID != 0)
                {

                    fileHdle = new HandleFID { FID = FID, index = index };
                    Debug.WriteLine(
                        "\n Open file : "
                        + strFilePath
                        + " in mode  "
                        + strAccessMode
                        + " is a suceess. \n   - FID : " + FID.ToString("X")
                        + "\n   - File index : " + index);

                }
                else
                {
                    Debug.WriteLine(
                        "\n Open file : "
                        + strFilePath
                        + " in mode  "
                        + strAccessMode
                        + " is a failure. Path unknown by file server");
                }
            }
            else
            {
                Debug.WriteLine(
                    "\n Open file : "
                    + strFilePath
                    + " in mode  "
                    + strAccessMode
                    + " is a protocol fault: "
                    + result.ToString("X"));
            }

            return fileHdle;
        }

        public Handle OpenDir(string strDirPath)
        {
            HandleDID dirHdle = null;

            UInt16 result = 0;
            UInt16 DID = 0;
            UInt32 index = 0;

            // Directories use subcode 2 and send an empty access mode. As with files, a zero DID
            // or a failed exchange gives null.
            if (OpenEntry(strDirPath, string.Empty, 2, ref DID, ref index, ref result))
            {
                if (DID != 0)
                {
                    dirHdle = new HandleDID { DID = DID, index = index };
                    Debug.WriteLine(
                        "\n Open dir : "
                       + strDirPath
                       + " is a suceess. \n   - DID : "
                       + DID.ToString("X")
                       + "\n   - File index : "
                       + dirHdle.index);
                }
                else
                {
                    Debug.WriteLine(
                        "\n Open dir : "
                        + strDirPath
                        + " is a failure. Path unknown by file server");
                }
            }
            else
            {
                Debug.WriteLine(
                    "\n Open dir : "
                    + strDirPath
                    + " is a protocol fault: "
                    + result.ToString("X"));
            }

            return dirHdle;
        }

        public UInt16 FileCopy(string src, string dest)
        {
            return 1;
        }
        public UInt16 FileClose(Handle filehandle)
        {
            Debug.Assert(filehandle != null);

            // 0x8080 is returned unchanged when the handle is not a HandleFID. Otherwise the reply
            // header's error field is returned, whether or not the close succeeded.
            UInt16 response = 0x8080;
            HandleFID fileHdle = filehandle as HandleFID;
            if (fileHdle != null)
            {
                if (CloseEntry(fileHdle.FID, 1, ref response))
                {
                    Debug.WriteLine(
                        "\n Close file : "
                        + fileHdle.FID.ToString("X")
                        + " is success");
                }
                else
                {
                    Debug.WriteLine(
                        "\n Close file : "
                        + fileHdle.FID.ToString("X")
                        + " is failure : "
                        + response.ToString("X"));
                }
            }
            else
            {
                Debug.WriteLine(
                    "\n Close file : "
                    + "Bad handle format");
            }

            return response;
        }

        public UInt16 CloseDir(Handle dirHandle)
        {
            Debug.Assert(dirHandle != null);

            // Same scheme as FileClose, with subcode 2: 0x8080 for a handle of the wrong type,
            // otherwise the server's error field.
            UInt16 response = 0x8080;
            HandleDID dirHdle = dirHandle as HandleDID;
            if (dirHdle != null)
            {
                if (CloseEntry(dirHdle.DID, 2, ref response))
                {
                    Debug.WriteLine(
                        "\n Close directory : "
                        + dirHdle.DID.ToString("X")
                        + " is success");
                }
                else
                {
                    Debug.WriteLine(
                        "\n Close directory : "
                        + dirHdle.DID.ToString("X")
                        + " is failure : "
                        + response.ToString("X"));
                }
            }
            else
            {
                Debug.WriteLine(
                    "\n Close directory : "
                    + "Bad handle format");
            }

            return response;
        }

        /// <summary>
        /// Reads up to u16Size * u16Count bytes in packets. It replaces bufferData with a new byte
        /// array holding only what arrived and returns that array's length.
        /// </summary>
        public UInt16 FileRead(ref object bufferData, UInt16 u16Size, UInt16 u16Count, Handle fileHandle)
        {
            Debug.Assert(fileHandle != null);

            UInt16 readBytes = 0;
            List<byte> readData = new List<byte>();

            HandleFID fileHdle = fileHandle as HandleFID;
            if (fileHdle != null)
            {
                // The product is cut to 16 bits, so 300 * 300 = 90000 becomes 24464. A zero
                // product still sends one read of size 0, because the loop is a do-while.
                UInt16 toRead = (UInt16)(u16Size * u16Count);
                byte[] resReadBuffer = null;

                // ReadEntry leaves the last exchange's error on the handle and advances the
                // handle's index from each reply.
                fileHdle.error = 0x8080;

                do
                {
                    // The packet size is queried on every pass. With 250 bytes to read and a
                    // maximum of 100, the packets are 100, 100 and 50.
                    UInt16 packetSize = toRead < _fmp_remSrv.IFMP_GetMaxBufferSize() ? toRead : _fmp_remSrv.IFMP_GetMaxBufferSize();

                    if (ReadEntry(fileHdle.FID, 1, 0, packetSize, ref resReadBuffer, ref fileHdle.index, ref fileHdle.error))
                    {
                        if (resReadBuffer != null)
                        {
                            Debug.WriteLine(
                                " Read file : "
                                + fileHdle.FID.ToString("X")
                                + " is success"
                                + "   - index = "
                                + fileHdle.index
                                + "   - readBytes = "
                                + resReadBuffer.Length);

                            // readBytes is a UInt16, so the total wraps above 65535.
                            readBytes += (UInt16)resReadBuffer.Length;
                            readData.AddRange(resReadBuffer);
                            // A full packet subtracts its size and the loop continues. Any other
                            // reply length is taken as the end of data and stops the loop.
                            toRead = (UInt16)(resReadBuffer.Length == packetSize ? toRead - resReadBuffer.Length : 0);
                        }
                        else
                        {
                            Debug.WriteLine(
                                " Read file : "
                                + fileHdle.FID.ToString("X")
                                + " is success"
                                + "   - index = "
                                + fileHdle.index
                                + "   - readBytes = 0");

                            toRead = 0;
                        }
                    }
                    else
                    {
                        Debug.WriteLine(
                            " Read file : "
                            + fileHdle.FID.ToString("X")
                            + " is protocol failure : "
                            + fileHdle.error.ToString("X"));

                        toRead = 0;
                    }
                } while (toRead > 0);
            }
            else
            {
                Debug.WriteLine(" Failed read file service execution: " + "Bad handle format");
            }

            // bufferData is replaced even when the handle is of the wrong type, and then it gets
            // an empty array with a return of 0.
            bufferData = readData.ToArray();
            return readBytes;
        }

        /// <summary>
        /// Reads a whole remote file into outputBuffer and returns the number of bytes stored. It
        /// opens the file with "r", sizes the buffer from the directory listing, pulls 226-byte
        /// chunks until a chunk returns nothing, and then closes the file. The EOF and error status
        /// checks after the loop affect only logging.
        /// </summary>
        public Int32 FileRead(out Byte[] outputBuffer, string filePath)
        {
            log.Debug("FileRead entering ...");

            Int32 writtenBytes = 0;
            outputBuffer = null;
            // Open file
            Handle srcHandle = FileOpen(filePath, "r");
            if (srcHandle == null)
            {
                //Log error
                Int16 errorId = FileError(srcHandle);
                log.Error("file opening failed : " + filePath + " - errorId = " + errorId.ToString());
            }
            else
            {
                // The path is split using the NUL-trimmed copy, but the removal is done on the
                // untrimmed one. For "/a/b.txt\0" the name is "b.txt", and Remove(3, 5) leaves
                // "/a/\0", so the trailing NUL stays on the directory.
                string filePathStr = filePath.TrimEnd('\0');
                string fileName = System.IO.Path.GetFileName(filePathStr);
                string directory = filePath.Remove(filePathStr.Length - fileName.Length, fileName.Length);

                // A size of 0 means the name was not found or the directory could not be opened.
                // In that case the progress event is not raised.
                Int32 fileNameSize = ReadFileSize(directory, fileName);

                // The buffer is sized from the listing. If the file yields more bytes than that,
                // the buffer grows to fit them.
                outputBuffer = new byte[fileNameSize];


                // Read from src
                const UInt16 BUFFER_SIZE = 0xE2;   //226 Bytes
                Int32 readBytes = 0;

                // Each FileRead call replaces this object with an array holding only the bytes
                // received, so BlockCopy copies exactly readBytes.
                Object bufferData = new byte[BUFFER_SIZE];

                log.Debug("FileRead starting ...");

                do
                {
                    // Each call may issue several packets. A call returning 0 bytes ends the loop.
                    readBytes = (Int32)FileRead(ref bufferData, 1, BUFFER_SIZE, srcHandle);

                    if (writtenBytes + readBytes > outputBuffer.Length)
                        Array.Resize(ref outputBuffer, writtenBytes + readBytes);

                    Buffer.BlockCopy((byte[])bufferData, 0, outputBuffer, writtenBytes, readBytes);


                    writtenBytes += readBytes;


                    if (onUpdateCmdProgress != null && fileNameSize > 0)
                        onUpdateCmdProgress(this, new ProgressEventArgs(writtenBytes, fileNameSize, false));

                } while (readBytes != 0);

                Int16 errorId = FileError(srcHandle);
                log.Debug("src file errord ID : " + filePath + " - errorId = " + errorId.ToString());

                // EOF here means the status reply's error field was 1.
                if (false == FileEOF(srcHandle))
                {
                    log.Warn("src file not fully read");
                }
                else
                {
                    // With no listed size, the read is logged as good if any bytes arrived.
                    // Otherwise the byte count must match the listing exactly.
                    if (fileNameSize == 0)
                    {
                        if (writtenBytes > 0)
                        {
                            log.Warn("File Read ok");
                        }
                        else
                        {
                            log.Warn("File Read nok - nothing copied");
                        }

                    }
                    else
                    {
                        if (writtenBytes == fileNameSize)
                        {
                            log.Warn("File Read ok");
                        }
                        else
                        {
                            log.Warn("src file not fully read");
                            log.Warn("\t\tWritten=" + writtenBytes + " On " + fileNameSize);
                        }
                    }

                }

                //Close file
                FileClose(srcHandle);
                
            }

            // When fewer bytes arrive than the listing gave, outputBuffer keeps the listed length
            // with zero bytes after writtenBytes. In that case the return value, not the array
            // length, gives the data size.
            return writtenBytes;
        }


        /// <summary>
        /// Opens the directory and walks its entries with ReadDir while it returns 0. It takes the
        /// size of the first entry whose NUL-stripped name equals fileName, and returns 0 when no
        /// entry matches.
        /// </summary>
        private Int32 ReadFileSize(string directory, string fileName)
        {
            Handle dirHandle = OpenDir(directory);
            Int32 size = 0;
            if (dirHandle != null)
            {
                FS_Find_Data dirData = new FS_Find_Data();
                UInt16 result = ReadDir(dirHandle, ref dirData);
                while (result == 0)
                {
                    if (dirData.strName != null)
                    {
                        if (dirData.strName.Replace("\0", "") == fileName)
                        {
                            size = dirData.info.Size;
                            break;
                        }
                    }
                    result = ReadDir(dirHandle, ref dirData);
                }
            }
            CloseDir(dirHandle);
            return size;
        }



        /// <summary>
        /// Fetches one directory entry per call, using a read with subcode 2 and size 1. The
        /// reply's index goes into a local, so the handle's index is not updated. The first 28
        /// bytes of the reply are seven 32-bit fields, and any rest is the name. The return value
        /// is the handle's error field after the exchange, and ReadFileSize keeps iterating while
        /// it is 0.
        /// </summary>
        public UInt16 ReadDir(Handle dirHandle, ref FS_Find_Data result)
        {
            Debug.Assert(dirHandle != null);

            byte[] resReadBuffer = null;

            HandleDID dirHdle = dirHandle as HandleDID;
            if (dirHdle != null)
            {
                UInt32 index = 0;

                dirHdle.error = 0x8080;

                if (ReadEntry(dirHdle.DID, 2, 0, 1, ref resReadBuffer, ref index, ref dirHdle.error))
                {
                    // A reply shorter than 28 bytes leaves result untouched while still returning
                    // the error field.
                    if (resReadBuffer != null && resReadBuffer.Length >= 28)
                    {
                        Debug.WriteLine(
                            " Read dir : "
                            + dirHdle.DID.ToString("X")
                            + " is success"
                            + "   - index = "
                            + dirHdle.index
                            + "   - readBytes = "
                            + resReadBuffer.Length);

                        //Artificial filling of result
                        result.info.Attrib = Utilities.FromByteTo32(resReadBuffer[0], resReadBuffer[1], resReadBuffer[2], resReadBuffer[3]);
                        result.info.Size = Utilities.FromByteTo32(resReadBuffer[4], resReadBuffer[5], resReadBuffer[6], resReadBuffer[7]);
                        result.info.DateTimeCreate = Utilities.FromByteTo32(resReadBuffer[8], resReadBuffer[9], resReadBuffer[10], resReadBuffer[11]);
                        result.info.DateAccess = Utilities.FromByteTo32(resReadBuffer[12], resReadBuffer[13], resReadBuffer[14], resReadBuffer[15]);
                        result.info.DateTimeWr = Utilities.FromByteTo32(resReadBuffer[16], resReadBuffer[17], resReadBuffer[18], resReadBuffer[19]);
                        result.info.BlkCnt = Utilities.FromByteTo32(resReadBuffer[20], resReadBuffer[21], resReadBuffer[22], resReadBuffer[23]);
                        result.info.BlckSize = Utilities.FromByteTo32(resReadBuffer[24], resReadBuffer[25], resReadBuffer[26], resReadBuffer[27]);

                        // A reply of exactly 28 bytes has no name, so strName is set to null, and
                        // ReadFileSize skips such entries.
                        if (resReadBuffer.Length > 28)
                        {
                            byte[] tmpByte = new byte[Convert.ToInt16(resReadBuffer.Length - 28)];
                            Array.Copy(resReadBuffer, 28, tmpByte, 0, tmpByte.Length);
                            result.strName = Utilities.ConvertBytesTabToStringHex(tmpByte);
                            result.strName = Utilities.ConvertBytesTabToString(result.strName);
                        }
                        else
                        {
                            result.strName = null;
                            log.Debug("\t\t\tError - " + BitConverter.ToString(resReadBuffer));
                        }
                    }
                }
                else
                {
                    string res = " Read dir : "
                        + dirHdle.DID.ToString("X")
                        + " is protocol failure : "
                        + dirHdle.error.ToString("X");

                    Debug.WriteLine(res);
                    log.Debug("\t\t\tError - " + res);
                }

                return dirHdle.error;
            }
            else
            {
                Debug.WriteLine(
                    " Failed read dir service execution: "
                    + "Bad handle format");

                // 0x8282 is returned for a handle that is not a HandleDID, distinct from the
                // 0x8080 the close methods use.
                return 0x8282;
            }
        }
        
        /// <summary>
        /// Sends u16Size * u16Count bytes from bufferData in packets and returns the number of
        /// whole items sent, as bytes written divided by u16Size. For example, size 4, count 3 and
        /// a maximum of 5 sends 5, 5 and 2 bytes and returns 12 / 4 = 3. bufferData must be a byte
        /// array holding at least that many bytes. A u16Size of 0 makes the final division throw
        /// DivideByZeroException.
        /// </summary>
        public UInt16 FileWrite(object bufferData, UInt16 u16Size, UInt16 u16Count, Handle fileHandle)
        {
            Debug.Assert(fileHandle != null);

            UInt16 writtenBytes = 0;
            byte[] inData = bufferData as byte[];

            HandleFID fileHdle = fileHandle as HandleFID;
            if (fileHdle != null)
            {
                UInt16 written = 0;
                UInt16 toWrite = (UInt16)(u16Size * u16Count);

                fileHdle.error = 0x8080;

                do
                {
                    // The packet size is the smaller of the bytes left and the current maximum,
                    // queried again on every pass.
                    UInt16 packetSize = toWrite < _fmp_remSrv.IFMP_GetMaxBufferSize() ? toWrite : _fmp_remSrv.IFMP_GetMaxBufferSize();
                    byte[] outData = new byte[packetSize];

                    // The source offset is the running total of bytes the server reported written,
                    // so each packet continues where the last one ended.
                    Array.Copy(inData, writtenBytes, outData, 0, packetSize);

                    if (WriteEntry(fileHdle.FID, 1, 0, outData, ref written, ref fileHdle.index, ref fileHdle.error))
                    {
                        writtenBytes += written;
                        // A partial write ends the loop, as with reads.
                        toWrite = (UInt16)(written == packetSize ? toWrite - written : 0);
                    }
                    else
                    {
                        log.Debug("\t\t\tError - Write file : " + fileHdle.FID.ToString("X") + " is protocol failure : " + fileHdle.error.ToString("X"));
                        toWrite = 0;
                    }
                } while (toWrite > 0);
            }
            else
            {
                Debug.WriteLine(" Failed write file service execution: " + "Bad handle format");
            }

            return (UInt16)(writtenBytes / u16Size);
        }
        public UInt16 Remove(string filename)
        {
            UInt16 response = 0;
            // Entry operations send the NUL-terminated path as UTF-8. Subcode 1 removes a file, 2
            // removes a directory, 3 makes a directory and 4 renames. Each call returns the reply
            // header's error field.
            if (false == OperationEntry(1, filename + "\0", ref response))
            {
                Debug.WriteLine("\n Failed Remove file service execution : " + response.ToString("X"));
            }
            return response;
        }
        public UInt16 RemoveDir(string dirname)
        {
            UInt16 response = 0;
            if (false == OperationEntry(2, dirname + "\0", ref response))
            {
                Debug.WriteLine("\n Failed Remove dir service execution: " + response.ToString("X"));
            }
            return response;
        }

        public UInt16 Rename(string oldPathName, string newPathName)
        {
            UInt16 response = 0;
            // Rename puts both paths in one payload, each followed by a NUL.
            if (false == OperationEntry(4, oldPathName + "\0" + newPathName + "\0", ref response))
            {
                Debug.WriteLine("\n Failed rename file service execution: " + response.ToString("X"));
            }
            return response;
        }
        public UInt16 MakeDir(string newdirname)
        {
            UInt16 response = 0;
            if (false == OperationEntry(3, newdirname + "\0", ref response))
            {
                Debug.WriteLine("\n Failed make dir service execution: " + response.ToString("X"));
            }
            return response;
        }

        /// <summary>
        /// The position is asked for with a read of subcode 3 and size 0, and it comes back as the
        /// reply's index. Returns 0 on failure or for a handle of the wrong type, the same as
        /// position 0.
        /// </summary>
        public Int32 FileTell(Handle fileHandle)
        {
            HandleFID fileHdle = fileHandle as HandleFID;
            if (fileHdle != null)
            {
                byte[] resReadBuffer = new byte[0];
                if (ReadEntry(fileHdle.FID, 3, 0, 0, ref resReadBuffer, ref fileHdle.index, ref fileHdle.error))
                {
                    return (Int32)fileHdle.index;
                }
                else
                {
                    Debug.WriteLine("\n Failed file tell service execution: " + fileHdle.error.ToString("X"));
                }
            }

            return 0;
        }

        public UInt16 FileSeek(Handle fileHandle, Int32 offset, UInt16 origin)
        {
            HandleFID fileHdle = fileHandle as HandleFID;
            if (fileHdle != null)
            {
                UInt16 written = 0;
                byte[] seek = new byte[6];

                // The 6-byte payload is the 32-bit offset in the byte order From32ToByte produces,
                // followed by origin with its most significant byte first.
                byte[] loffset = Utilities.From32ToByte(offset);


                Array.Copy(loffset, seek, 4);

                seek[4] = Utilities.GetMostSignificantByte(origin);
                seek[5] = Utilities.GetLeastSignificantByte(origin);


                // Seek travels as a write with subcode 2. Returns the reply's error field after a
                // successful exchange, and a non-zero error value otherwise.
                if (WriteEntry(fileHdle.FID, 2, 0, seek, ref written, ref fileHdle.index, ref fileHdle.error))
                {
                    return fileHdle.error;
                }
                else
                {
                    Debug.WriteLine("\n Failed file seek service execution: " + fileHdle.error.ToString("X"));
                    return fileHdle.error != 0 ? fileHdle.error : (UInt16)0x8080;
                }
            }

            return 0x8080;
        }


        public Boolean FileEOF(Handle fileHandle)
        {
            Debug.Assert(fileHandle != null);

            HandleFID fileHdle = fileHandle as HandleFID;
            if (fileHdle != null)
            {
                if (StatusEntry(fileHdle.FID, 1, ref fileHdle.error))
                {
                    // End of file is signalled by status subcode 1 returning 1 in the error field.
                    // A failed exchange or a wrong handle type gives false.
                    return fileHdle.error == 1;
                }
            }

            return false;
        }


        public Int16 FileError(Handle fileHandle)
        {
            Debug.Assert(fileHandle != null);

            HandleFID fileHdle = fileHandle as HandleFID;
            if (fileHdle != null)
            {
                if (StatusEntry(fileHdle.FID, 2, ref fileHdle.error))
                {
                    // Status subcode 2 returns the error field cast to Int16, so 0x8080 reads as
                    // -32640. The method returns 1 when the exchange fails or the handle is of the
                    // wrong type.
                    return (Int16)(fileHdle.error);
                }
            }

            return 1;
        }

        #endregion
        #region outils
        /// <summary>
        /// Sends an open request (code 2) with the path and access mode. On success it decodes the
        /// entry id and starting index from the reply. On failure EID stays 0 and u16Error takes
        /// the message header's error field.
        /// </summary>
        private bool OpenEntry(string filePath, string accessMode, byte subCode, ref UInt16 EID, ref UInt32 index, ref UInt16 u16Error)
        {
            EID = 0;
            u16Error = 0x8080;
            Boolean isSuccess = false;

            FMP_Message fmp_Data = new FMP_Message { fmp_header = { u08Code = 2, u08SubCode = subCode } };

            if (ProtocolSerializer.EncodeOpenReqMessageData(filePath, accessMode, ref fmp_Data.tu08MessageData))
            {
                fmp_Data.u16MessageDataSize = (UInt16)fmp_Data.tu08MessageData.Length;

                isSuccess = _fmp_remSrv.IFMP_OpenService(ref fmp_Data);
            }

            if (isSuccess)
            {

                // DecodeOpenRespMessageData fills EID and index. An EID of 0 after success is what
                // FileOpen and OpenDir report as an unknown path.
                ProtocolSerializer.DecodeOpenRespMessageData(fmp_Data.tu08MessageData, ref EID, ref index);
            }
            else
            {
                u16Error = fmp_Data.fmp_header.u16Error;
                log.Debug("\t\t\tError - code : " + u16Error.ToString("X"));
            }

            return isSuccess;
        }
        /// <summary>
        /// Close (code 3) sends no payload and copies the reply's error field whatever the outcome.
        /// </summary>
        private bool CloseEntry(UInt16 i_EID, byte subCode, ref UInt16 u16Error)
        {
            Boolean isSuccess = false;

            FMP_Message fmp_Data = new FMP_Message
            {
                fmp_header =
                {
                    EID = i_EID,
                    u08Code = 3,
                    u08SubCode = subCode
                }
            };

            isSuccess = _fmp_remSrv.IFMP_CloseService(ref fmp_Data);

            u16Error = fmp_Data.fmp_header.u16Error;
            return isSuccess;
        }

        /// <summary>
        /// Read (code 4) encodes the size and offset, and u16Error stays 0x8080 if encoding fails.
        /// Only a successful reply updates index and dataBuffer; otherwise they keep the values
        /// they had.
        /// </summary>
        private bool ReadEntry(UInt16 i_EID, byte subCode, UInt32 offset, UInt16 dataSize, ref byte[] dataBuffer, ref UInt32 index, ref UInt16 u16Error)
        {
            u16Error = 0x8080;
            Boolean isSuccess = false;

            FMP_Message fmp_Data = new FMP_Message
            {
                fmp_header =
                {
                    EID = i_EID,
                    u08Code = 4,
                    u08SubCode = subCode
                }
            };

            if (ProtocolSerializer.EncodeReadReqMessageData(dataSize, offset, ref fmp_Data.tu08MessageData))
            {
                fmp_Data.u16MessageDataSize = (UInt16)fmp_Data.tu08MessageData.Length;

                isSuccess = _fmp_remSrv.IFMP_ReadService(ref fmp_Data);
                // The error field is copied before the success check, so callers see the server's
                // code on failure too.
                u16Error = fmp_Data.fmp_header.u16Error;
            }

            if (isSuccess)
            {
                ProtocolSerializer.DecodeReadRespMessageData(fmp_Data.tu08MessageData, ref index, ref dataBuffer);
            }

            return isSuccess;
        }
        /// <summary>
        /// Write (code 5) follows the same pattern, decoding the new index and the byte count the
        /// server accepted.
        /// </summary>
        private bool WriteEntry(UInt16 i_EID, byte subCode, UInt32 offset, byte[] dataBuffer, ref UInt16 writtenBytes, ref UInt32 index, ref UInt16 u16Error)
        {
            u16Error = 0x8080;
            Boolean isSuccess = false;

            FMP_Message fmp_Data = new FMP_Message
            {
                fmp_header =
                {
                    EID = i_EID,
                    u08Code = 5,
                    u08SubCode = subCode
                }
            };

            if (ProtocolSerializer.EncodeWriteReqMessageData(dataBuffer, offset, ref fmp_Data.tu08MessageData))
            {
                fmp_Data.u16MessageDataSize = (UInt16)fmp_Data.tu08MessageData.Length;

                isSuccess = _fmp_remSrv.IFMP_WriteService(ref fmp_Data);
                u16Error = fmp_Data.fmp_header.u16Error;
            }

            if (isSuccess)
            {
                ProtocolSerializer.DecodeWriteRespMessageData(fmp_Data.tu08MessageData, ref index, ref writtenBytes);
            }
            else
            {
                Debug.WriteLine("ReadEntry protocol service execution failed!");
            }

            return isSuccess;
        }
        /// <summary>
        /// Entry operations (code 6) carry no entry id, only the UTF-8 path bytes. They go through
        /// IFMP_EntriesOpeService, which can negotiate a client id first.
        /// </summary>
        private bool OperationEntry(byte subCode, string filePath, ref UInt16 u16Error)
        {
            Boolean isSuccess = false;

            FMP_Message fmp_Data = new FMP_Message
            {
                fmp_header =
                {
                    u08Code = 6,
                    u08SubCode = subCode
                }
            };

            UTF8Encoding utf8 = new UTF8Encoding();
            fmp_Data.tu08MessageData = utf8.GetBytes(filePath);
            fmp_Data.u16MessageDataSize = (UInt16)fmp_Data.tu08MessageData.Length;

            isSuccess = _fmp_remSrv.IFMP_EntriesOpeService(ref fmp_Data);
            u16Error = fmp_Data.fmp_header.u16Error;

            return isSuccess;
        }
        /// <summary>
        /// Status (code 7) sends no payload, and the answer travels in the reply header's error
        /// field.
        /// </summary>
        private bool StatusEntry(UInt16 i_EID, byte subCode, ref UInt16 u16Error)
        {
            Boolean isSuccess = false;

            FMP_Message fmp_Data = new FMP_Message
            {
                fmp_header =
                {
                    u08Code = 7,
                    u08SubCode = subCode,
                    EID = i_EID
                },
                u16MessageDataSize = 0
            };

            isSuccess = _fmp_remSrv.IFMP_StatusService(ref fmp_Data);
            u16Error = fmp_Data.fmp_header.u16Error;

            return isSuccess;
        }
        #endregion
    }
}
