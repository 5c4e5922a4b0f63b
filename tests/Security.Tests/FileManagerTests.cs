/*
 * Tests the local file provider and the FMP server through their public interfaces. Each test gets
 * its own scratch directory, created by the constructor and deleted by Dispose. Local tests call
 * the provider directly. A logical-drive test routes calls through a file server whose client
 * hands each frame to the remote provider's ProcessRequest. Server tests encode request frames
 * with ProtocolSerializer, pass them to ProcessRequest and decode the replies. Server tests
 * negotiate first, because later requests carry the client id that negotiation returns and that
 * Send reads from a shared field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FileManager.FileManagerRemote.Interface;
using FileManager.FileManagerRemote.RemoteServer;
using FileManager.ProvidedObjects;
using FileManagerProtocol;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 010: the local provider (local disk and a logical drive) and the PC's FMP server driven by
    /// frames built with 012's codec.
    /// </summary>
    [Collection("FMP")]
    public class FileManagerTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test-class instance gives each test its own directory. Dispose can then
        /// delete it recursively without touching other tests.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fm-" + Guid.NewGuid().ToString("N"));
        private readonly IFileManager local = FileManager.Manager.FileManager.GetLocalProvider();
        private readonly IFMPServices server = FileManager.Manager.FileManager.GetRemoteProvider();
        /// <summary>
        /// Set by Negotiate through the decoder's ref parameter, and copied into every later
        /// request header by Send.
        /// </summary>
        private ushort clientId;
        /// <summary>
        /// Sequence id for the next request. Send advances it unless the caller passes its own id.
        /// </summary>
        private byte seq;

        public FileManagerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string P(string name) => Path.Combine(dir, name);

        // ---------------------------------------------------------------- local provider

        [Fact]
        public void LocalProvider_WritesReadsListsRenamesRemoves()
        {
            // Ten bytes, so each read, seek and tell result below can be checked against a known
            // length.
            byte[] data = Encoding.ASCII.GetBytes("0123456789");
            Handle h = local.FileOpen(P("a.bin"), "w");
            Assert.Equal(10, local.FileWrite(data, 1, 10, h));
            Assert.Equal(0, local.FileClose(h));

            // The whole-file overload is given the path with a trailing NUL here. It returns the
            // byte count and hands back the contents through the out array.
            Assert.Equal(10, local.FileRead(out byte[] whole, P("a.bin") + "\0"));
            Assert.Equal(data, whole);
            h = local.FileOpen(P("a.bin"), "r");
            object buffer = null;
            // The buffer starts as null; the provider fills it with the bytes read.
            Assert.Equal(4, local.FileRead(ref buffer, 1, 4, h));
            Assert.False(local.FileEOF(h));
            // Asking for 8 bytes with only 6 left returns 6, and reaching the end sets EOF.
            Assert.Equal(6, local.FileRead(ref buffer, 1, 8, h));
            Assert.Equal(data.Skip(4), (byte[])buffer);
            Assert.True(local.FileEOF(h));
            // Seeking 3 back from the end of the 10-byte file lands on 7, which also clears EOF.
            Assert.Equal(0, local.FileSeek(h, -3, (ushort)FileManager.ProvidedObjects.SeekOrigin.FS_SEEK_END));
            Assert.False(local.FileEOF(h));
            Assert.Equal(7, local.FileTell(h));
            Assert.Equal(0, local.FileError(h));
            Assert.Equal(0, local.FileClose(h));

            Assert.Equal(0, local.MakeDir(P("sub")));
            var names = new Dictionary<string, int>();
            Handle d = local.OpenDir(dir);
            var entry = new FS_Find_Data();
            // The cap of 5 stops the loop even if ReadDir never reports the end. The dictionary's
            // Add throws if a name is listed twice.
            for (int i = 0; i < 5 && local.ReadDir(d, ref entry) == 0; i++)
                names.Add(entry.strName, entry.info.Size);
            // Once the listing ends, the entry's name is left empty.
            Assert.Equal(string.Empty, entry.strName);
            Assert.Equal(0, local.CloseDir(d));
            Assert.Equal(new Dictionary<string, int> { { "a.bin", 10 }, { "sub", 0 } }, names);

            // Backslashes are the code's separators; they map to the local one.
            Assert.Equal(0, local.Rename(P("a.bin"), P("sub") + "\\b.bin"));
            // The file must now sit inside "sub", which shows the backslash was taken as a
            // separator.
            Assert.True(File.Exists(Path.Combine(P("sub"), "b.bin")));
            Assert.Equal(0, local.Remove(P("sub") + "\\b.bin"));
            Assert.Equal(0, local.RemoveDir(P("sub")));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void LocalProvider_FailuresGiveNullOrNonZero()
        {
            File.WriteAllText(P("a.txt"), "x");
            Assert.Null(local.FileOpen(P("missing"), "r"));
            // An unrecognised mode string makes the open fail with null instead of throwing.
            Assert.Null(local.FileOpen(P("a.txt"), "q"));
            Assert.Null(local.OpenDir(P("missing")));
            Assert.NotEqual(0, local.Remove(P("missing")));
            // Fails because the directory still holds a.txt.
            Assert.NotEqual(0, local.RemoveDir(dir));
            Assert.NotEqual(0, local.MakeDir(P("a.txt")));
            Assert.NotEqual(0, local.Rename(P("missing"), P("b")));
            // For a missing file, the whole-file read returns 0 and leaves the out array null.
            Assert.Equal(0, local.FileRead(out byte[] none, P("missing")));
            Assert.Null(none);

            Handle h = local.FileOpen(P("a.txt"), "r");
            // Writing through a handle opened with "r" writes nothing, and the error is then
            // reported by FileError.
            Assert.Equal(0, local.FileWrite(new byte[] { 1 }, 1, 1, h));
            Assert.NotEqual(0, local.FileError(h));
            local.FileClose(h);
            // A second close of the same handle must fail.
            Assert.NotEqual(0, local.FileClose(h));
        }

        /// <summary>
        /// The PC's FMP client, sending each frame straight to the PC's FMP server.
        /// </summary>
        private class Loopback : FMPClient
        {
            /// <summary>
            /// The frame is passed by ref and replaced with the server's reply, so the caller reads
            /// the response from the same variable.
            /// </summary>
            protected override void EncapsulateAndSend(ref byte[] frame_FMP)
            {
                frame_FMP = FileManager.Manager.FileManager.GetRemoteProvider().ProcessRequest(frame_FMP);
            }
        }

        [Fact]
        public void LogicalDrive_GoesToItsFileServer()
        {
            var fileServer = new FileRemServer(new Loopback());
            // Maps the drive prefix "Keypad7:\" to the scratch directory, so paths under that
            // prefix are served through fileServer and the loopback.
            Assert.True(FileManager.Manager.FileManager.RegisterNewFSInLocal(fileServer, "Keypad7:\\", dir + "/"));
            try
            {
                // Registering the same prefix a second time is refused.
                Assert.False(FileManager.Manager.FileManager.RegisterNewFSInLocal(fileServer, "Keypad7:\\", dir + "/"));
                // 503 bytes: 0..255 repeated, so misplaced bytes would show up in the comparison.
                byte[] data = Enumerable.Range(0, 503).Select(i => (byte)i).ToArray();
                Handle h = local.FileOpen("Keypad7:\\k.bin", "w");
                // Paths on the logical drive give a HandleFID instead of a local handle.
                Assert.IsType<HandleFID>(h);
                Assert.Equal(503, local.FileWrite(data, 1, 503, h));
                Assert.Equal(0, local.FileClose(h));
                Assert.Equal(data, File.ReadAllBytes(P("k.bin")));

                UtilsUC.ProgressEventArgs progress = null;
                // Keeps the last progress event, so the check below sees the final Done and Total.
                local.onUpdateCmdProgress += (s, e) => progress = e;
                Assert.Equal(503, local.FileRead(out byte[] back, "Keypad7:\\k.bin"));
                Assert.Equal(data, back);
                Assert.Equal((503, 503), (progress.Done, progress.Total));
            }
            finally
            {
                // Unregistering in finally stops the drive from leaking into other tests when an
                // assertion fails.
                Assert.True(FileManager.Manager.FileManager.UnRegisterLocalFS("Keypad7:\\"));
            }
            // With the drive gone, the same path no longer opens.
            Assert.Null(local.FileOpen("Keypad7:\\k.bin", "r"));
        }

        // ---------------------------------------------------------------- FMP server

        private FMP_Message Send(byte code, byte sub, ushort eid = 0, byte[] data = null, int seqId = -1)
        {
            // Builds one request: header fields, the payload, and its length, with 0 for a null
            // payload.
            var request = new FMP_Message
            {
                fmp_header = { u16ClientId = clientId, u08SeqId = seqId < 0 ? seq : (byte)seqId, u08Code = code, u08SubCode = sub, EID = eid },
                tu08MessageData = data,
                u16MessageDataSize = (ushort)(data?.Length ?? 0)
            };
            // The id wraps from 127 back to 0 because of the 0x7F mask. An explicit seqId leaves
            // the counter alone, so a test can resend the same id.
            if (seqId < 0)
                seq = (byte)((seq + 1) & 0x7F);
            // Round trip: encode to native bytes, let the server process them, and decode the
            // reply. Every reply must be a response carrying the request's function code.
            FMP_Message reply = ProtocolSerializer.DecodeMessageFromNativeFormat(server.ProcessRequest(ProtocolSerializer.EncodeMessageInNativeFormat(request)));
            Assert.True(reply.fmp_header.isResponse);
            Assert.Equal(code, reply.fmp_header.u08Code);
            return reply;
        }

        private FMP_Message Negotiate(ushort maxBuffer = 1006, ushort timeout = 30000)
        {
            byte[] data = null;
            // Asks for version 0x0100 with the given buffer size and timeout. The server answers
            // with the values it grants.
            ProtocolSerializer.EncodeNegotiateMessageData(0x0100, maxBuffer, timeout, 1039, ref data);
            // Client id 0 is used for the negotiate request itself. Decoding the reply overwrites
            // it with the id the server assigns.
            clientId = 0;
            FMP_Message reply = Send(FUNCTION_CODE.NEGOTIATE, 0, 0, data);
            ushort version = 0, size = 0;
            short granted = 0;
            ProtocolSerializer.DeoceNegotiateMessageData(reply.tu08MessageData, ref clientId, ref version, ref size, ref granted);
            return reply;
        }

        private ushort Open(string path, string mode, byte sub = FUNCTION_SUBCODE.OPENFILE)
        {
            byte[] data = null;
            ProtocolSerializer.EncodeOpenReqMessageData(path, mode, ref data);
            FMP_Message reply = Send(FUNCTION_CODE.OPEN, sub, 0, data);
            ushort eid = 0;
            uint index = 0;
            // Returns only the entry id, which is 0 when the open fails. The returned index is
            // ignored.
            ProtocolSerializer.DecodeOpenRespMessageData(reply.tu08MessageData, ref eid, ref index);
            return eid;
        }

        private (uint Index, byte[] Data, FMP_Message Reply) Read(ushort eid, byte sub, ushort count)
        {
            byte[] data = null;
            // The second argument is 0 in every read request these helpers send.
            ProtocolSerializer.EncodeReadReqMessageData(count, 0, ref data);
            FMP_Message reply = Send(FUNCTION_CODE.READ, sub, eid, data);
            uint index = 0;
            byte[] read = null;
            ProtocolSerializer.DecodeReadRespMessageData(reply.tu08MessageData, ref index, ref read);
            return (index, read, reply);
        }

        private (uint Index, ushort Written, FMP_Message Reply) Write(ushort eid, byte sub, byte[] bytes, int seqId = -1)
        {
            byte[] data = null;
            // The bytes to write are wrapped into the request payload. With WRITESEEK the same
            // path carries the seek arguments.
            ProtocolSerializer.EncodeWriteReqMessageData(bytes, 0, ref data);
            FMP_Message reply = Send(FUNCTION_CODE.WRITE, sub, eid, data, seqId);
            uint index = 0;
            ushort written = 0;
            ProtocolSerializer.DecodeWriteRespMessageData(reply.tu08MessageData, ref index, ref written);
            return (index, written, reply);
        }

        /// <summary>
        /// Seek payload: the 32-bit offset bytes from From32ToByte, then the origin with its most
        /// significant byte first.
        /// </summary>
        private static byte[] SeekData(int offset, ushort origin) =>
            Utilities.From32ToByte(offset).Concat(new[] { Utilities.GetMostSignificantByte(origin), Utilities.GetLeastSignificantByte(origin) }).ToArray();

        /// <summary>
        /// Each path is NUL-terminated and joined in order, so rename sends the old path and then
        /// the new one.
        /// </summary>
        private FMP_Message EntryOpe(byte sub, params string[] paths) =>
            Send(FUNCTION_CODE.ENTOPE, sub, 0, Encoding.UTF8.GetBytes(string.Concat(paths.Select(p => p + "\0"))));

        [Fact]
        public void Server_Negotiate_GivesClientIdAndClampsParameters()
        {
            FMP_Message reply = Negotiate(1006, 30000);
            Assert.False(reply.fmp_header.isError);
            Assert.Equal(0, reply.fmp_header.u16Error);
            // The first six reply bytes are checked against fixed values, so any change in the
            // version or the granted parameters shows up here.
            Assert.Equal(new byte[] { 1, 0, 0, 228, 0x4E, 0x20 }, reply.tu08MessageData.Take(6));
            ushort first = clientId;
            Assert.NotEqual(0, first);
            Negotiate();
            // Each negotiation hands out a new client id.
            Assert.NotEqual(first, clientId);

            byte[] data = null;
            ProtocolSerializer.EncodeNegotiateMessageData(0x0200, 1006, 30000, 1039, ref data);
            // The same request with version 0x0200 gets an error response instead of a client id.
            reply = Send(FUNCTION_CODE.NEGOTIATE, 0, 0, data);
            Assert.True(reply.fmp_header.isError);
            Assert.Equal(0x8182, reply.fmp_header.u16Error);
        }

        [Fact]
        public void Server_OpenWriteClose_WritesTheFileAndReleasesTheEntry()
        {
            Negotiate();
            ushort eid = Open(P("w.bin"), "w");
            Assert.NotEqual(0, eid);
            var first = Write(eid, FUNCTION_SUBCODE.WRITEFILE, new byte[300]);
            Assert.False(first.Reply.fmp_header.isError);
            Assert.Equal((300u, (ushort)300), (first.Index, first.Written));
            // The index is the file position after the write: 300 + 5 = 305.
            Assert.Equal(305u, Write(eid, FUNCTION_SUBCODE.WRITEFILE, new byte[] { 1, 2, 3, 4, 5 }).Index);

            FMP_Message close = Send(FUNCTION_CODE.CLOSE, FUNCTION_SUBCODE.CLOSEFILE, eid);
            Assert.False(close.fmp_header.isError);
            Assert.Equal(0, close.fmp_header.u16Error);
            Assert.Equal(305, new FileInfo(P("w.bin")).Length);
            // Closing an entry that is already released fails with the code for an unknown entry.
            close = Send(FUNCTION_CODE.CLOSE, FUNCTION_SUBCODE.CLOSEFILE, eid);
            Assert.True(close.fmp_header.isError);
            Assert.Equal(0x8281, close.fmp_header.u16Error);
        }

        [Fact]
        public void Server_ReadToEndOfFile_ReportsEofStatus()
        {
            File.WriteAllBytes(P("r.bin"), Encoding.ASCII.GetBytes("ABCDEFGHIJ"));
            Negotiate();
            ushort eid = Open(P("r.bin"), "r");
            var read = Read(eid, FUNCTION_SUBCODE.READFILE, 6);
            Assert.Equal((6u, "ABCDEF"), (read.Index, Encoding.ASCII.GetString(read.Data)));
            // After 6 of the 10 bytes, the EOF status is still 0.
            Assert.Equal(0, Send(FUNCTION_CODE.STATUS, FUNCTION_SUBCODE.STATUS_EOF, eid).fmp_header.u16Error);

            read = Read(eid, FUNCTION_SUBCODE.READFILE, 6);
            // The second request asks for 6 bytes but gets the 4 that remain, leaving the index at
            // 10.
            Assert.Equal((10u, "GHIJ"), (read.Index, Encoding.ASCII.GetString(read.Data)));
            FMP_Message eof = Send(FUNCTION_CODE.STATUS, FUNCTION_SUBCODE.STATUS_EOF, eid);
            Assert.False(eof.fmp_header.isError);
            // EOF is reported as 1 in the error field of a response that is not flagged as an
            // error, with an empty payload.
            Assert.Equal(1, eof.fmp_header.u16Error);
            Assert.Empty(eof.tu08MessageData);
            Assert.Equal(0, Send(FUNCTION_CODE.STATUS, FUNCTION_SUBCODE.STATUS_ERROR, eid).fmp_header.u16Error);
            Assert.Equal(0, Send(FUNCTION_CODE.CLOSE, FUNCTION_SUBCODE.CLOSEFILE, eid).fmp_header.u16Error);
        }

        [Fact]
        public void Server_TellAfterSeek_GivesThePosition()
        {
            File.WriteAllBytes(P("s.bin"), new byte[10]);
            Negotiate();
            ushort eid = Open(P("s.bin"), "r+");
            Read(eid, FUNCTION_SUBCODE.READFILE, 3);
            // Origin 0 puts the position at 7, whatever the earlier read did.
            Assert.Equal(0, Write(eid, FUNCTION_SUBCODE.WRITESEEK, SeekData(7, 0)).Reply.fmp_header.u16Error);
            // READTELL with a count of 0 returns the position in the index and no data.
            var tell = Read(eid, FUNCTION_SUBCODE.READTELL, 0);
            Assert.Equal(7u, tell.Index);
            Assert.Empty(tell.Data);
            // Origin 2 counts from the end: 10 - 2 gives the 8 checked below.
            Write(eid, FUNCTION_SUBCODE.WRITESEEK, SeekData(-2, 2));
            Assert.Equal(8u, Read(eid, FUNCTION_SUBCODE.READTELL, 0).Index);
        }

        [Fact]
        public void Server_DirectoryListing_RunsToItsEnd()
        {
            File.WriteAllText(P("x.txt"), "xyz");
            Directory.CreateDirectory(P("y"));
            Negotiate();
            // A directory is opened through the OPEN code with the OPENDIR subcode and an empty
            // mode.
            ushort did = Open(dir, string.Empty, FUNCTION_SUBCODE.OPENDIR);
            Assert.NotEqual(0, did);
            var listed = new Dictionary<string, int>();
            (uint Index, byte[] Data, FMP_Message Reply) entry = default;
            for (int i = 0; i < 5; i++)
            {
                entry = Read(did, FUNCTION_SUBCODE.READDIR, 1);
                if (entry.Reply.fmp_header.u16Error != 0)
                    break;
                // Takes the name from byte 28 of the entry, leaving out the final byte, and the
                // size from bytes 4 to 7.
                listed.Add(Encoding.UTF8.GetString(entry.Data, 28, entry.Data.Length - 29), Utilities.FromByteTo32(entry.Data[4], entry.Data[5], entry.Data[6], entry.Data[7]));
            }
            Assert.Equal(new Dictionary<string, int> { { "x.txt", 3 }, { "y", 0 } }, listed);
            Assert.False(entry.Reply.fmp_header.isError);
            // The end of the listing is a response that is not flagged as an error, with an empty
            // payload.
            Assert.Empty(entry.Data);
            Assert.Equal(0, Send(FUNCTION_CODE.CLOSE, FUNCTION_SUBCODE.CLOSEDIR, did).fmp_header.u16Error);
        }

        [Fact]
        public void Server_EntryOperations_ChangeTheDisk()
        {
            Negotiate();
            Assert.Equal(0, EntryOpe(FUNCTION_SUBCODE.OPE_SUB_CODE_MAKE, P("d")).fmp_header.u16Error);
            Assert.True(Directory.Exists(P("d")));
            // Rename sends two paths; the directory is renamed from d to e.
            Assert.Equal(0, EntryOpe(FUNCTION_SUBCODE.OPE_SUB_CODE_RENAME, P("d"), P("e")).fmp_header.u16Error);
            File.WriteAllText(Path.Combine(P("e"), "f.txt"), "f");
            Assert.Equal(0, EntryOpe(FUNCTION_SUBCODE.OPE_SUB_CODE_REMOVE, Path.Combine(P("e"), "f.txt")).fmp_header.u16Error);
            FMP_Message rmdir = EntryOpe(FUNCTION_SUBCODE.OPE_SUB_CODE_REMDIR, P("e"));
            Assert.Equal(0, rmdir.fmp_header.u16Error);
            Assert.Empty(rmdir.tu08MessageData);
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            // Removing e again fails because it no longer exists.
            Assert.NotEqual(0, EntryOpe(FUNCTION_SUBCODE.OPE_SUB_CODE_REMOVE, P("e")).fmp_header.u16Error);
        }

        [Fact]
        public void Server_UnknownClientId_IsRefused()
        {
            // No negotiation: the request goes out with client id 0, which must be refused before
            // the directory is made.
            clientId = 0;
            FMP_Message reply = EntryOpe(FUNCTION_SUBCODE.OPE_SUB_CODE_MAKE, P("d"));
            Assert.True(reply.fmp_header.isError);
            Assert.Equal(0x8280, reply.fmp_header.u16Error);
            Assert.False(Directory.Exists(P("d")));
        }

        [Fact]
        public void Server_RepeatedSequenceNumber_AnswersAgainWithoutRunning()
        {
            Negotiate();
            ushort eid = Open(P("q.bin"), "w");
            // Both writes use the fixed sequence id 42 instead of the counter.
            var first = Write(eid, FUNCTION_SUBCODE.WRITEFILE, new byte[] { 1, 2, 3 }, 42);
            var again = Write(eid, FUNCTION_SUBCODE.WRITEFILE, new byte[] { 1, 2, 3 }, 42);
            Assert.Equal(first.Reply.tu08MessageData, again.Reply.tu08MessageData);
            Assert.Equal(3u, again.Index);
            // The file holds 3 bytes, not 6: the repeated request got back the first reply, and
            // the write did not run again.
            Assert.Equal(3, new FileInfo(P("q.bin")).Length);
        }

        [Fact]
        public void Server_FailedRequests_AreErrorResponses()
        {
            Negotiate();
            ushort did = Open(dir, string.Empty, FUNCTION_SUBCODE.OPENDIR);
            // Writing to a directory entry is refused with an error response.
            FMP_Message reply = Write(did, FUNCTION_SUBCODE.WRITEFILE, new byte[] { 1 }).Reply;
            Assert.True(reply.fmp_header.isError);
            Assert.Equal(0x8282, reply.fmp_header.u16Error);

            byte[] data = null;
            ProtocolSerializer.EncodeOpenReqMessageData(P("x"), "w", ref data);
            // Subcode 9 is not one the server accepts for OPEN.
            reply = Send(FUNCTION_CODE.OPEN, 9, 0, data);
            Assert.True(reply.fmp_header.isError);
            Assert.Equal(0x8181, reply.fmp_header.u16Error);

            Assert.Equal(0, Open(P("missing"), "r"));
            // 0x1234 was never opened, so the read fails with the same code as the double close
            // above.
            reply = Read(0x1234, FUNCTION_SUBCODE.READFILE, 1).Reply;
            Assert.True(reply.fmp_header.isError);
            Assert.Equal(0x8281, reply.fmp_header.u16Error);
        }
    }
}
