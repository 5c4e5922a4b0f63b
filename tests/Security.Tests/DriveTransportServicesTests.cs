/*
 * Checks the drive service codec against fixed byte vectors. Each Encode method must produce an
 * exact request frame from a requester, a session and its arguments. Each Decode method must turn
 * a reply into response codes, statuses and typed values. Replies are built with Reply, which puts
 * the 8-byte header in front of a data section, while Hex and Mask build expected frames and
 * 512-bit masks. The decoder tests also feed short, oversized, null and wrong-service replies to
 * fix which response code each failure maps to, and the two theories share one switch that picks a
 * decoder by service id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using DTS = DriveTransportServices.DriveTransportServices;
using static DriveTransportServices.DriveTransportTypes;

namespace Security.Tests
{
    /// <summary>
    /// 011 (DriveTransportServices): the drive service frames it encodes and the replies it decodes.
    /// </summary>
    public class DriveTransportServicesTests
    {
        // familyType 1, deviceType 1, accessLevel 0: requester id 0x0808, as 021 uses.
        private static readonly Requester Req = new Requester { familyType = 1, deviceType = 1, accessLevel = 0 };

        /// <summary>
        /// Spaces are removed first, so the groupings in the expected strings only mirror the frame
        /// fields; each pair of hex digits then becomes one byte.
        /// </summary>
        private static byte[] Hex(string hex)
        {
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>A reply: service id, response code, session 5, R data 0, data size, reserved, then the data.</summary>
        private static byte[] Reply(byte service, byte responseCode, params byte[] data)
        {
            // The data size goes big-endian into bytes 4 and 5, so a 2-byte data section gives 00
            // 02; the size-mismatch test later overwrites byte 5 to make the header disagree with
            // the data that follows.
            return new byte[] { service, responseCode, 5, 0, (byte)(data.Length >> 8), (byte)data.Length, 0, 0 }.Concat(data).ToArray();
        }

        /// <summary>A 64-byte (512-bit) mask with the given bit indexes set.</summary>
        private static byte[] Mask(params int[] bits)
        {
            // 512 bits need 64 bytes.
            var mask = new byte[64];
            foreach (int bit in bits)
                mask[bit / 8] |= (byte)(1 << (bit % 8));
            return mask;
        }

        /// <summary>
        /// Every request header here is 8 bytes: service id, the two requester bytes 08 08, the
        /// session, the method's second numeric argument (7 in the heartbeat), a big-endian data
        /// size and a zero byte. In the open-session frame the data 13 88 is the 5000 timeout and
        /// the session byte is 0.
        /// </summary>
        [Fact]
        public void Encoders_BuildHeaderAndDataSection()
        {
            Assert.Equal(Hex("07 0808 00 00 0002 00 1388"), DTS.EncodeOpenSessionInNativeFormat(5000, 0, Req));
            Assert.Equal(Hex("08 0808 05 00 0000 00"), DTS.EncodeCloseSessionInNativeFormat(5, 0, Req));
            Assert.Equal(Hex("0A 0808 05 00 0000 00"), DTS.EncodeGetSessionInfoInNativeFormat(5, 0, Req));
            Assert.Equal(Hex("09 0808 05 07 0000 00"), DTS.EncodeHeatBeatInNativeFormat(5, 7, Req));
            // The data size counts the whole data section: here 6 is one count byte, one zero byte
            // and two 2-byte addresses, while the read-params frame on the next line has no zero
            // byte after the count and so a size of 5.
            Assert.Equal(Hex("03 0808 05 00 0006 00 02 00 0102 0A0B"), DTS.EncodeGetParamDescInNativeFormat(new ushort[] { 0x0102, 0x0A0B }, 5, 0, Req));
            Assert.Equal(Hex("01 0808 05 00 0005 00 02 0C81 2000"), DTS.EncodeReadParamsnNativeFormat(new ushort[] { 0x0C81, 0x2000 }, 5, 0, Req));
            // The expected frame assumes the entries come out in the order they were added.
            var write = new Dictionary<ushort, WriteParamArgs>
            {
                { 0x2000, new WriteParamArgs { type = eType.Num16, value = 300 } },
                { 0x2001, new WriteParamArgs { type = eType.Num32, value = 0x00012345 } },
            };
            // Size 0x0D = 13: the count byte, then address, type byte and value for each entry,
            // 2+1+2 for the Num16 300 (01 2C) and 2+1+4 for the Num32.
            Assert.Equal(Hex("02 0808 05 00 000D 00 02 2000 01 012C 2001 02 00012345"), DTS.EncodeWriteParamsInNativeFormat(write, 5, 0, Req));
            Assert.Equal(Hex("04 0808 05 00 0004 00 01 00 2300"), DTS.EncodeReadObjectsInNativeFormat(new ushort[] { 0x2300 }, 5, 0, Req));
            // Each object is its address, a 2-byte length and its bytes, so the size is 8: the two
            // bytes 01 00, then 2 + 2 + 2.
            Assert.Equal(Hex("05 0808 05 00 0008 00 01 00 2301 0002 AABB"), DTS.EncodeWriteObjectsInNativeFormat(new Dictionary<ushort, byte[]> { { 0x2301, new byte[] { 0xAA, 0xBB } } }, 5, 0, Req));
            // The two id bytes come first, then a 2-byte length and the data; with null data on
            // the next line the length is 0000 and the size drops to 4.
            Assert.Equal(Hex("0B 0808 05 00 0005 00 23 10 0001 01"), DTS.EncodeExecuteServiceInNativeFormat(0x23, 0x10, new byte[] { 1 }, 5, 0, Req));
            Assert.Equal(Hex("0B 0808 05 00 0004 00 04 03 0000"), DTS.EncodeExecuteServiceInNativeFormat(4, 3, null, 5, 0, Req));
            Assert.Equal(Hex("0C 0808 05 00 0003 00 01 01 00"), DTS.EncodeGetServiceStatusInNativeFormat(1, 1, 0, 5, 0, Req));
        }

        [Fact]
        public void SessionDecoders_ReadSessionTimeoutAndInfo()
        {
            // Data bytes 0, 9, 13 88 decode to SESSION_OK, session 9 and timeout 0x1388 = 5000.
            var open = DTS.DecodeOpenSessionFromNativeFormat(Reply(7, 0, 0, 9, 0x13, 0x88));
            Assert.Equal((eResponseCode.Resp_OK, eSessionResult.SESSION_OK, (byte)9, (ushort)5000), (open.responseCode, open.Error, open.SessionId, open.TimeOut));
            // A nonzero first data byte gives SESSION_FAIL.
            Assert.Equal(eSessionResult.SESSION_FAIL, DTS.DecodeOpenSessionFromNativeFormat(Reply(7, 0, 1, 0, 0, 0)).Error);

            // Data 0, 2, 1 gives status OK, two sessions, and the flag byte 1 read as true.
            var info = DTS.DecodeGetSessionInfoFromNativeFormat(Reply(10, 0, 0, 2, 1));
            Assert.Equal((eSessionResult.SESSION_OK, (byte)2, true), (info.Error, info.SessionCount, info.oldestSession));

            Assert.Equal(eResponseCode.Resp_OK, DTS.DecodeCloseSessionFomNativeFormat(Reply(8, 0)));
            // The heartbeat decoder returns the reply's response code; here 2 maps to
            // Resp_InvSessId.
            Assert.Equal(eResponseCode.Resp_InvSessId, DTS.DecodeHeartBeatFromNativeFormat(Reply(9, 2)));
            // another service's reply, or none, is not a heartbeat
            Assert.Equal(eResponseCode.Svc_DecryptErr, DTS.DecodeHeartBeatFromNativeFormat(Reply(8, 0)));
            // A null reply still yields a result object, with Resp_InvLng as its response code.
            Assert.Equal(eResponseCode.Resp_InvLng, DTS.DecodeOpenSessionFromNativeFormat(null).responseCode);
        }

        [Fact]
        public void GetParamDesc_DecodesNumberAndListItems_With512BitMask()
        {
            // The data starts with a 2-byte count of 3. Each item opens with a status byte, a
            // 2-byte address and a 4-character code, and the type-specific bytes follow; 0x27 0x0F
            // is 9999. The third item is the single status byte 1 with nothing after it, and it
            // still produces an entry.
            byte[] data = new byte[] { 0, 3 }
                // Num16 0x0C81 "ACC ", signed+visible+always, unit "s", dot 1, min 0, max 9999, value 30, default 30
                .Concat(new byte[] { 0, 0x0C, 0x81 }).Concat("ACC ".Select(c => (byte)c)).Concat(new byte[] { 0x1E, 1, (byte)'s', 1, 0, 0, 0x27, 0x0F, 0, 30, 0, 30 })
                // List16 0x2000 "LST ", value 300, default 0, possible 0, 300, 511
                .Concat(new byte[] { 0, 0x20, 0x00 }).Concat("LST ".Select(c => (byte)c)).Concat(new byte[] { 0x04, 0x01, 0x2C, 0, 0 }).Concat(Mask(0, 300, 511))
                // not described
                .Concat(new byte[] { 1 }).ToArray();

            var result = DTS.DecodeGetParamDescFromNativeFormat(Reply(3, 0, data));

            // The count sets the length of tParamDesc, failed items included.
            Assert.Equal((eResponseCode.Resp_OK, eServiceResult.Svc_OK, 3), (result.responseCode, result.serviceResult, result.tParamDesc.Length));
            ParamDesc num = result.tParamDesc[0];
            // The tuple comparison checks every field at once. The max is compared as uint and the
            // value as a boxed ushort, so the decoder has to box a Num16 value with exactly that
            // type.
            Assert.Equal((eGetParamDesc.Desc_OK, (ushort)0x0C81, "ACC ", eType.Num16, true, true, eMutable.Always, "s", (byte)1, 9999u, (object)(ushort)30),
                (num.result, num.address, num.code, num.type, num.signed, num.visible, num.mutable, num.unit, num.dot, num.max, num.value));
            ParamDesc list = result.tParamDesc[1];
            Assert.Equal((eType.List16, (object)(ushort)300), (list.type, list.value));
            // possibleValue holds the mask's set bit indexes in ascending order.
            Assert.Equal(new ushort[] { 0, 300, 511 }, list.possibleValue);
            Assert.Equal(eGetParamDesc.Desc_KO, result.tParamDesc[2].result);
        }

        [Fact]
        public void ReadParams_DecodesEachTypeAndSkipsFailedItems()
        {
            // After the 2-byte count 5, each item starts with a type or status byte. 01 takes two
            // value bytes (01 2C = 300) and 02 takes four (0x00012345). A lone 0x10 carries no
            // value, 03 takes two (BE EF), and 04 is followed by a 64-byte mask.
            byte[] data = new byte[] { 0, 5, 0x01, 0x01, 0x2C, 0x02, 0x00, 0x01, 0x23, 0x45, 0x10, 0x03, 0xBE, 0xEF, 0x04 }
                .Concat(Mask(1, 256, 511)).ToArray();

            var result = DTS.DecodeReadParamsFormNativeFormat(Reply(1, 0, data));

            Assert.Equal(eResponseCode.Resp_OK, result.responseCode);
            // Only the first four values are compared here because the fifth is an array, checked
            // below; the failed item's value is null.
            Assert.Equal(new object[] { (ushort)300, 0x12345u, null, (ushort)0xBEEF }, result.paramsResult.Take(4).Select(p => p.value));
            Assert.Equal(new List<eReadWriteParam> { eReadWriteParam.Param_OK, eReadWriteParam.Param_OK, eReadWriteParam.Param_KO, eReadWriteParam.Param_OK, eReadWriteParam.Param_OK },
                result.paramsResult.Select(p => p.result).ToList());
            // The mask item decodes to the indexes of its set bits.
            Assert.Equal(new ushort[] { 1, 256, 511 }, result.paramsResult[4].value);

            // a Num32 item cut short
            Assert.Equal(eResponseCode.Resp_InvLng, DTS.DecodeReadParamsFormNativeFormat(Reply(1, 0, 0, 1, 0x02, 0x00, 0x01)).responseCode);
        }

        [Fact]
        public void WriteParamsAndObjects_DecodeOneStatusPerItem()
        {
            // The bytes 0 3 are the count, followed by one status byte per parameter: 0, 1 and 2
            // give OK, KO and InvParam.
            var writeParams = DTS.DecodeWriteParamsFromNativeFormat(Reply(2, 0, 0, 3, 0, 1, 2));
            Assert.Equal(new List<eReadWriteParam> { eReadWriteParam.Param_OK, eReadWriteParam.Param_KO, eReadWriteParam.InvParam }, writeParams.paramsResult.ToList());

            // Two statuses follow the count: 0 is Obj_OK and 3 is InvObj.
            var writeObjects = DTS.DecodeWriteObjectsFromNativeFormat(Reply(5, 0, 0, 2, 0, 3));
            Assert.Equal(new List<eReadWriteObj> { eReadWriteObj.Obj_OK, eReadWriteObj.InvObj }, writeObjects.objectResults.Select(o => o.result).ToList());

            // fewer statuses than the count announces
            Assert.Equal(eResponseCode.Resp_InvLng, DTS.DecodeWriteObjectsFromNativeFormat(Reply(5, 0, 0, 2, 0)).responseCode);
        }

        [Fact]
        public void ReadObjects_TakesValueOfOkObjectAndSkipsFailedOne()
        {
            // The first object is status 0, length 00 02 and the bytes AA BB; the second has
            // status 3 and gets InvObj, with no value asserted.
            var result = DTS.DecodeReadObjectsFromNativeFormat(Reply(4, 0, 0, 2, 0, 0, 2, 0xAA, 0xBB, 3, 0, 0));

            Assert.Equal(new byte[] { 0xAA, 0xBB }, result.objectResults[0].value);
            Assert.Equal(eReadWriteObj.InvObj, result.objectResults[1].result);
            // the length claims more bytes than came
            Assert.Equal(eResponseCode.Resp_InvLng, DTS.DecodeReadObjectsFromNativeFormat(Reply(4, 0, 0, 1, 0, 0, 5, 0xAA)).responseCode);
        }

        [Fact]
        public void ExecuteServiceAndStatus_CarryDataOnlyWhereTheStatusSays()
        {
            // Data 1, 7, 00 02, AA BB: status 1 is STS_OK and 7 the service-specific result, then
            // a 2-byte length and that many bytes.
            var done = DTS.DecodeExecuteServiceFromNativeFormat(Reply(11, 0, 1, 7, 0, 2, 0xAA, 0xBB));
            Assert.Equal((eServiceStatusResult.STS_OK, (byte)7, (ushort)2), (done.serviceStatus, done.specificServiceResult, done.specifcDataLength));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, done.specificDataSection);

            // With status 4 (InProgress) the execute-service reply ends after the result byte, and
            // specificDataSection stays null.
            var inProgress = DTS.DecodeExecuteServiceFromNativeFormat(Reply(11, 0, 4, 3));
            Assert.Equal((eServiceStatusResult.STS_InProgress, (byte)3, (byte[])null), (inProgress.serviceStatus, inProgress.specificServiceResult, inProgress.specificDataSection));

            // STS_OK whose length header claims more than came
            Assert.Equal(eResponseCode.Svc_DecryptIncst, DTS.DecodeExecuteServiceFromNativeFormat(Reply(11, 0, 1, 0, 0, 9)).responseCode);

            // The service-status reply carries the 2-byte length and data even for InProgress: 00
            // 01, then 0x5A.
            var status = DTS.DecodeGetServiceStatusFromNativeFormat(Reply(12, 0, 4, 0, 0, 1, 0x5A));
            Assert.Equal(eServiceStatusResult.STS_InProgress, status.serviceStatus);
            Assert.Equal(new byte[] { 0x5A }, status.specificDataSection);
            // the service status reply needs the length header for InProgress too
            Assert.Equal(eResponseCode.Svc_DecryptIncst, DTS.DecodeGetServiceStatusFromNativeFormat(Reply(12, 0, 4, 0)).responseCode);
        }

        /// <summary>
        /// An OK reply with an empty data section must be accepted by each of the five item
        /// decoders.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        public void ServiceDecoders_OkReplyWithoutData_ReturnsOkWithNoItems(byte service)
        {
            // Reply with no data gives a header whose size is 0.
            Assert.Equal(eResponseCode.Resp_OK, DecodeResponseCode(service, Reply(service, 0)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(11)]
        public void ServiceDecoders_ReportDriveErrorAndSizeMismatch(byte service)
        {
            // A response code of 2 comes back as Resp_InvSessId.
            Assert.Equal(eResponseCode.Resp_InvSessId, DecodeResponseCode(service, Reply(service, 2)));
            // There are two data bytes, but byte 5 of the header is then set to 9, so the
            // announced size no longer matches and each decoder must return Svc_DecryptIncst.
            byte[] badSize = Reply(service, 0, 0, 1);
            badSize[5] = 9;
            Assert.Equal(eResponseCode.Svc_DecryptIncst, DecodeResponseCode(service, badSize));
            // another service's reply
            Assert.Equal(eResponseCode.Resp_InvLng, DecodeResponseCode(service, Reply(10, 0)));
        }

        /// <summary>
        /// Maps a service id to its decoder; any id other than 1 to 5 goes to the execute-service
        /// decoder, which is how service 11 is reached.
        /// </summary>
        private static eResponseCode DecodeResponseCode(byte service, byte[] reply)
        {
            switch (service)
            {
                case 1: return DTS.DecodeReadParamsFormNativeFormat(reply).responseCode;
                case 2: return DTS.DecodeWriteParamsFromNativeFormat(reply).responseCode;
                case 3: return DTS.DecodeGetParamDescFromNativeFormat(reply).responseCode;
                case 4: return DTS.DecodeReadObjectsFromNativeFormat(reply).responseCode;
                case 5: return DTS.DecodeWriteObjectsFromNativeFormat(reply).responseCode;
                default: return DTS.DecodeExecuteServiceFromNativeFormat(reply).responseCode;
            }
        }
    }
}
