/*
 * Round-trips FMP frames and each data-part codec through ProtocolSerializer, and checks the frame
 * log control that watches them. A frame here is a 14-byte big-endian header followed by the data;
 * the header holds the client id, sequence and ack ids, code, subcode, EID and data size. The
 * decode tests cover null, empty, truncated-header and short-data input. The data-part tests pair
 * each Encode method with its Decode, then feed a buffer too short to hold the fields. The
 * monitoring test runs in its own non-parallel collection because it reads a log fed by every
 * encode and decode.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FileManagerProtocol;
using FileManagerProtocol.UserControl;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 012: the FMP frame and data-part codecs, and the frame log control.
    /// </summary>
    [Collection("FMP")]
    public class FileManagerProtocolTests
    {
        [Fact]
        public void Frame_RoundTripsHeaderAndData()
        {
            // The nested initializer fills in the header the message already holds rather than
            // assigning a new one.
            var request = new FMP_Message
            {
                fmp_header = { u16ClientId = 0x1234, u08SeqId = 5, u08AckId = 0x80, u08Code = FUNCTION_CODE.READ, u08SubCode = 2, EID = 0xBEEF },
                tu08MessageData = new byte[] { 1, 2, 3 },
                u16MessageDataSize = 3
            };
            byte[] frame = ProtocolSerializer.EncodeMessageInNativeFormat(request);
            // Byte layout: 12 34 client id, 00 00, seq 05, ack 80, 00 00, code 04 for READ,
            // subcode 02, EID BE EF, size 00 03, then the three data bytes: 14 header bytes plus
            // data.
            Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 5, 0x80, 0, 0, 4, 2, 0xBE, 0xEF, 0, 3, 1, 2, 3 }, frame);

            FMP_Message decoded = ProtocolSerializer.DecodeMessageFromNativeFormat(frame);
            Assert.Equal(0x1234, decoded.fmp_header.u16ClientId);
            Assert.Equal(5, decoded.fmp_header.u08SeqId);
            Assert.Equal(0x80, decoded.fmp_header.u08AckId);
            Assert.Equal(FUNCTION_CODE.READ, decoded.fmp_header.u08Code);
            Assert.Equal(0xBEEF, decoded.fmp_header.EID);
            // A request encodes with both flags clear.
            Assert.False(decoded.fmp_header.isResponse || decoded.fmp_header.isError);
            Assert.Equal(new byte[] { 1, 2, 3 }, decoded.tu08MessageData);

            // An error response: code bits 0xC0 set, the second word is the error.
            request.fmp_header.isResponse = request.fmp_header.isError = true;
            // With the error flag set, u16Error is written as the second word (00 00 in the
            // request frame above) and read back from there.
            request.fmp_header.u16Error = 0x8281;
            decoded = ProtocolSerializer.DecodeMessageFromNativeFormat(ProtocolSerializer.EncodeMessageInNativeFormat(request));
            Assert.True(decoded.fmp_header.isResponse && decoded.fmp_header.isError);
            Assert.Equal(FUNCTION_CODE.READ, decoded.fmp_header.u08Code);
            Assert.Equal(0x8281, decoded.fmp_header.u16Error);
            // The error response decodes with EID 0, even though the request set 0xBEEF.
            Assert.Equal(0, decoded.fmp_header.EID);
        }

        /// <summary>
        /// null gives FRAME_INV_LGTH and an empty frame gives FRAME_IN_TO. The 13-byte frame is one
        /// short of the 14-byte header, and the 15-byte frame announces 00 02 data bytes but
        /// carries only AA.
        /// </summary>
        [Theory]
        [InlineData(null, ERROR_CODES.FRAME_INV_LGTH)]
        [InlineData("", ERROR_CODES.FRAME_IN_TO)]
        [InlineData("00010000800000000401000000", ERROR_CODES.FRAME_INV_LGTH)]
        [InlineData("0001000080000000040100000002AA", ERROR_CODES.MESSAGE_INV_LGTH)]
        public void Frame_DecodeErrors(string hex, ushort error)
        {
            // A null string stays a null frame, so the decoder sees null rather than an empty
            // array.
            byte[] frame = hex == null ? null : Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            FMP_Message decoded = ProtocolSerializer.DecodeMessageFromNativeFormat(frame);
            Assert.True(decoded.fmp_header.isError);
            Assert.Equal(error, decoded.fmp_header.u16Error);
            // A failed decode leaves the data null.
            Assert.Null(decoded.tu08MessageData);
        }

        [Fact]
        public void DataParts_RoundTrip()
        {
            byte[] data = null;
            // Version 0x0100, size 228, timeout 5000 and id 1039 become the big-endian pairs 01
            // 00, 00 E4, 13 88 and 04 0F, in that order.
            Assert.True(ProtocolSerializer.EncodeNegotiateMessageData(0x0100, 228, 5000, 1039, ref data));
            Assert.Equal(new byte[] { 1, 0, 0, 228, 0x13, 0x88, 0x04, 0x0F }, data);
            ushort id = 0, version = 0, size = 0;
            short timeout = 0;
            // The decoder's ref order differs from the encoder's: id comes first, then version,
            // size and timeout, hence the reordered tuple below.
            Assert.True(ProtocolSerializer.DeoceNegotiateMessageData(data, ref id, ref version, ref size, ref timeout));
            Assert.Equal((0x0100, 228, 5000, 1039), (version, size, timeout, id));
            // Seven bytes, one short of the eight written above, are refused.
            Assert.False(ProtocolSerializer.DeoceNegotiateMessageData(new byte[7], ref id, ref version, ref size, ref timeout));

            Assert.True(ProtocolSerializer.EncodeOpenReqMessageData("dir\\a.bin", "r+", ref data));
            string path = null, mode = null;
            Assert.True(ProtocolSerializer.DecodeOpenReqMessagedata(data, ref path, ref mode));
            // The decoded path keeps a trailing NUL that the mode lacks.
            Assert.Equal(("dir\\a.bin\0", "r+"), (path, mode));
            // Overwriting the first byte is enough for the decoder to refuse the buffer.
            data[0] = 7;
            Assert.False(ProtocolSerializer.DecodeOpenReqMessagedata(data, ref path, ref mode));

            Assert.True(ProtocolSerializer.EncodeOpenRespMessageData(0xA1B2, 0x01020304, ref data));
            ushort eid = 0;
            uint index = 0;
            Assert.True(ProtocolSerializer.DecodeOpenRespMessageData(data, ref eid, ref index));
            Assert.Equal((0xA1B2, 0x01020304u), (eid, index));

            // The offset has its top bit set, so the 32-bit field must round-trip as unsigned.
            Assert.True(ProtocolSerializer.EncodeReadReqMessageData(200, 0x80000001, ref data));
            ushort count = 0;
            uint offset = 0;
            Assert.True(ProtocolSerializer.DecodeReadReqMessageData(data, ref count, ref offset));
            Assert.Equal((200, 0x80000001u), (count, offset));
            Assert.False(ProtocolSerializer.DecodeReadReqMessageData(new byte[7], ref count, ref offset));

            byte[] buffer = null;
            // Index 9 and two bytes go in; the decoder returns them through index and buffer.
            Assert.True(ProtocolSerializer.EncodeReadRspMessageData(9, new byte[] { 7, 8 }, ref data));
            Assert.True(ProtocolSerializer.DecodeReadRespMessageData(data, ref index, ref buffer));
            Assert.Equal(9u, index);
            Assert.Equal(new byte[] { 7, 8 }, buffer);
            Assert.False(ProtocolSerializer.DecodeReadRespMessageData(new byte[3], ref index, ref buffer));

            // The write request takes the bytes first and the offset second, while its decoder
            // returns the offset first and the bytes second.
            Assert.True(ProtocolSerializer.EncodeWriteReqMessageData(new byte[] { 5, 6, 7 }, 3, ref data));
            Assert.True(ProtocolSerializer.DecodeWriteReqMessageData(data, ref offset, ref buffer));
            Assert.Equal(3u, offset);
            Assert.Equal(new byte[] { 5, 6, 7 }, buffer);
            Assert.False(ProtocolSerializer.DecodeWriteReqMessageData(new byte[3], ref offset, ref buffer));

            // 70000 exceeds a ushort, so the index field must hold 32 bits; the written count 300
            // fits in 16.
            Assert.True(ProtocolSerializer.EncodeWriteRspMessageData(70000, 300, ref data));
            ushort written = 0;
            Assert.True(ProtocolSerializer.DecodeWriteRespMessageData(data, ref index, ref written));
            Assert.Equal((70000u, 300), (index, written));
            Assert.False(ProtocolSerializer.DecodeWriteRespMessageData(new byte[5], ref index, ref written));
        }
    }

    /// <summary>
    /// xUnit runs a collection with DisableParallelization on its own, so no other test's frames
    /// reach the log while its rows are counted.
    /// </summary>
    [CollectionDefinition("FMP monitor", DisableParallelization = true)]
    public class FmpMonitorCollection
    {
    }

    /// <summary>
    /// The frame log is a process-wide target of every encode and decode, so it runs alone and is
    /// detached again at the end.
    /// </summary>
    [Collection("FMP monitor")]
    public class FmpMonitoringTests
    {
        [Fact]
        public void FrameLog_ShowsSentAndReceivedFrames_AndClears()
        {
            using (var form = new Form())
            {
                try
                {
                    // The form is shown so the control and its list get window handles; the loop
                    // below pumps messages until the rows arrive.
                    var monitor = new FMPMonitoring { Dock = DockStyle.Fill };
                    form.Controls.Add(monitor);
                    form.Show();
                    // The list is a private field, reached by reflection under the name
                    // frameLogging.
                    var log = (ListView)typeof(FMPMonitoring).GetField("frameLogging", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);

                    // The encode logs a Tx row, decoding that frame logs an Rx row, and the 3-byte
                    // frame logs an Rx error row.
                    var open = new FMP_Message { fmp_header = { u08Code = FUNCTION_CODE.OPEN }, tu08MessageData = new byte[] { 1, 0 }, u16MessageDataSize = 2 };
                    byte[] frame = ProtocolSerializer.EncodeMessageInNativeFormat(open);
                    ProtocolSerializer.DecodeMessageFromNativeFormat(frame);
                    ProtocolSerializer.DecodeMessageFromNativeFormat(new byte[3]);
                    // Rows land through the message loop, so messages are pumped up to 50 times or
                    // until three rows exist.
                    for (int i = 0; i < 50 && log.Items.Count < 3; i++)
                        Application.DoEvents();

                    Assert.Equal(3, log.Items.Count);
                    string[] Row(int i) => log.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
                    // The Tx row shows the 16 frame bytes: 14 header bytes with code 02 at byte 8
                    // and size 00 02, then 01 00. Each byte is followed by a space, the last one
                    // too.
                    Assert.Equal(new[] { "Tx", "OPEN", "00 00 00 00 00 00 00 00 02 00 00 00 00 02 01 00 " }, Row(0));
                    Assert.Equal(new[] { "Rx", "OPEN" }, Row(1).Take(2));
                    // A frame too short for a header is labelled FRMLGTH and drawn in red.
                    Assert.Equal(new[] { "Rx", "FRMLGTH", "00 00 00 " }, Row(2));
                    Assert.Equal(System.Drawing.Color.Red, log.Items[2].ForeColor);

                    // The Clear button is a child of the monitor's first control.
                    monitor.Controls[0].Controls.OfType<Button>().Single(b => b.Text == "Clear").PerformClick();
                    Assert.Empty(log.Items);
                }
                finally
                {
                    // Resetting the static in finally keeps later encodes and decodes from
                    // reaching this control once the form is disposed, even when an assertion
                    // fails.
                    FMPMonitoring.fmp_Monitoring = null;
                }
            }
        }
    }
}
