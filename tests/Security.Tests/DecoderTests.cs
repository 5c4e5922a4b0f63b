/*
 * Builds small sample inputs in code and writes them into a per-test temporary folder. It runs
 * each decoder's CanDecodePS2File and DecodePS2File on them, checking the device type out value,
 * the text returned and how bad input is refused. ATV inputs are ZIP packages around a binary
 * Conf.pck made of length-prefixed records. TeSysU inputs are a version word, a run of 32-bit
 * registers and a version-specific trailer. The XML the TeSysU decoder returns is then fed to the
 * TeSysT decoder, which must accept it and return it unchanged. The spreadsheet reader is checked
 * on NPOI workbooks in both file formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ExcelConfiguratorReader;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The PS2 file decoders (004, 006, 009, 013, 015) on sample files made here, and the
    /// spreadsheet reader (005).
    /// </summary>
    public class DecoderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, created
        /// in the constructor and removed recursively in Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "decoders-" + Guid.NewGuid().ToString("N"));

        public DecoderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes the bytes under the test folder, replacing any file of the same name, and returns
        /// the full path.
        /// </summary>
        private string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Encoding.UTF8.GetBytes emits no byte order mark, so the file holds only the encoded
        /// text.
        /// </summary>
        private string Write(string name, string text)
        {
            return Write(name, Encoding.UTF8.GetBytes(text));
        }

        // ---- 004: ATV configuration package (ZIP holding Conf.pck) ----

        private static byte[] PckRecord(string name, byte[] data)
        {
            // Each record is one byte giving the name length, then the ASCII name, a four-byte
            // length and the data. On a little-endian host the reversal makes the length
            // big-endian, so a 32-byte payload gives 00 00 00 20. A name longer than 255
            // characters would wrap in the length byte.
            byte[] len = BitConverter.GetBytes((uint)data.Length);
            Array.Reverse(len);
            return new[] { (byte)name.Length }.Concat(Encoding.ASCII.GetBytes(name)).Concat(len).Concat(data).ToArray();
        }

        private static byte[] AtvPackage(byte[] confPck)
        {
            using (var memory = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream outlives the archive's disposal.
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    // Conf.pck sits among other CONF/ entries, so the sample is a package with
                    // more than the one entry the test cares about.
                    foreach (var entry in new[] { ("CONF/Conf.pck", confPck), ("CONF/PrdInfo.xml", new byte[] { 60, 120, 47, 62 }), ("CONF/Other.bin", new byte[10]) })
                    {
                        using (Stream stream = zip.CreateEntry(entry.Item1).Open())
                        {
                            stream.Write(entry.Item2, 0, entry.Item2.Length);
                        }
                    }
                }
                // The bytes are taken after the archive is disposed, because the ZIP central
                // directory is written only then.
                return memory.ToArray();
            }
        }

        private static byte[] Compat(string deviceName, ushort c1ct)
        {
            // Builds a 32-byte block with the first four characters of the device name at offset 8
            // and the c1ct value little-endian at 0x1B and 0x1C. For 68 these bytes are 0x44 then
            // 0x00. A name shorter than four characters makes GetBytes throw.
            var compat = new byte[32];
            Encoding.ASCII.GetBytes(deviceName, 0, 4, compat, 8);
            compat[0x1B] = (byte)(c1ct & 0xFF);
            compat[0x1C] = (byte)(c1ct >> 8);
            return compat;
        }

        [Theory]
        [InlineData("ATV9", 26948, null, "ATV9xx")]
        [InlineData("ATS4", 65, null, "ATS480")]
        [InlineData("ATV6", 26945, null, "ATV6xx")]
        [InlineData("ATV9", 1234, null, "")]
        [InlineData("ATV9", 68, "ATV930=26948,68;ATV320=68", "ATV930")]
        public void AtvPackageGivesDeviceTypeFromC1CtAndProductCards(string deviceName, int c1ct, string cards, string expected)
        {
            // The record name is "/PrdConfigPackCompat.cfg" plus a NUL, 25 characters, so the
            // record starts with byte 25. A second small record follows so the compat record is
            // not the last one in the pack.
            byte[] pck = PckRecord("/PrdConfigPackCompat.cfg\0", Compat(deviceName, (ushort)c1ct)).Concat(PckRecord("a.db", new byte[3])).ToArray();
            string path = Write("drive.cfg", AtvPackage(pck));
            var decoder = new ATVProcessDecoder.ATVProcessDecoder();
            if (cards != null)
            {
                // Parses "ATV930=26948,68;ATV320=68" into ATV930 → [26948, 68] and ATV320 → [68].
                // The expected "ATV930" shows which card is picked, even though ATV320 lists the
                // same value 68.
                decoder.SupportedProductCards = cards.Split(';').Select(c => c.Split('=')).ToDictionary(p => p[0], p => p[1].Split(',').ToList());
            }

            // Acceptance does not depend on recognising the device: the 1234 row is still accepted
            // with an empty type. Every row expects DecodePS2File to return a single space.
            Assert.True(decoder.CanDecodePS2File(path, out string deviceType));
            Assert.Equal(expected, deviceType);
            Assert.Equal(" ", decoder.DecodePS2File(path));
        }

        [Fact]
        public void AtvRefusesNonZipAndOtherExtensionAndThrowsOnTruncatedPck()
        {
            var decoder = new ATVProcessDecoder.ATVProcessDecoder();
            // A file that is not a ZIP is refused instead of throwing, and the out value is set to
            // an empty string.
            Assert.False(decoder.CanDecodePS2File(Write("text.cfg", "not a zip"), out string deviceType));
            Assert.Equal("", deviceType);

            byte[] package = AtvPackage(PckRecord("PrdConfigPackCompat.cfg", Compat("ATV9", 68)));
            // A package whose compat record name lacks the leading slash and NUL, saved under a
            // .zip name, is expected to be refused.
            Assert.False(decoder.CanDecodePS2File(Write("drive.zip", package), out deviceType));

            // The full record is 1 + 23 + 4 + 32 = 60 bytes. Keeping 30 leaves a header that
            // declares 32 data bytes with only 2 present, and the test expects an exception rather
            // than a refusal.
            byte[] truncated = PckRecord("PrdConfigPackCompat.cfg", Compat("ATV9", 68)).Take(30).ToArray();
            Assert.ThrowsAny<Exception>(() => decoder.CanDecodePS2File(Write("bad.bki", AtvPackage(truncated)), out deviceType));
        }

        // ---- 006: TeSys U backups; 013: TeSys T XML checked against its schema ----

        private static byte[] TeSysUBackup(uint version, int registerCount, IDictionary<int, int> registers, byte[] trailer)
        {
            // Writes the version as four little-endian bytes, then registerCount 32-bit values
            // with missing keys written as 0, then the trailer. The samples come to 4 + 196·4 + 19
            // = 807 bytes for version 0, 4 + 223·4 + 20 = 916 for version 210 and 4 + 224·4 + 35 =
            // 935 for version 250.
            var data = new List<byte>(BitConverter.GetBytes(version));
            for (int k = 0; k < registerCount; k++)
            {
                data.AddRange(BitConverter.GetBytes(registers.TryGetValue(k, out int value) ? value : 0));
            }
            data.AddRange(trailer);
            return data.ToArray();
        }

        private static void Text(IDictionary<int, int> registers, int first, string text)
        {
            // Pads the text with NUL to 12 characters and packs two characters per register, the
            // first in the high byte. "LULC08" thus fills registers with 'L'<<8|'U', 'L'<<8|'C'
            // and '0'<<8|'8', and the last three hold 0. Text beyond 12 characters is dropped.
            text = text.PadRight(12, '\0');
            for (int i = 0; i < 6; i++)
            {
                registers[first + i] = (text[2 * i] << 8) | text[2 * i + 1];
            }
        }

        private static byte[] Ints(params int[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public static IEnumerable<object[]> TeSysUBackups()
        {
            // Only the version 0 sample sets these registers. The other two pass an empty or
            // one-entry table, and their expected topology still names a model but leaves
            // ModelVersion empty.
            var registers = new Dictionary<int, int> { { 80, 8 }, { 81, 320 }, { 75, 16 }, { 76, 33000 }, { 62, 31 } };
            Text(registers, 64, "LUCM12BL");
            Text(registers, 50, "LULC08");
            byte[] v0Trailer = new byte[7].Concat(Encoding.ASCII.GetBytes("LUCMX6BL")).Concat(new byte[4]).ToArray();
            yield return new object[] { TeSysUBackup(0, 196, registers, v0Trailer), "<Base>LUB32</Base><ControlUnitReference>LUCM12BL</ControlUnitReference><ControlUnitVersion>V3.3</ControlUnitVersion><ModelReference>LULC08</ModelReference><ModelVersion>V3.1</ModelVersion>" };
            byte[] v210Trailer = Encoding.ASCII.GetBytes("LUCM1XBL").Concat(Ints(1, 5, 0)).ToArray();
            yield return new object[] { TeSysUBackup(210, 223, new Dictionary<int, int>(), v210Trailer), "<Base>Starter</Base><ControlUnitReference>LUCM1XBL</ControlUnitReference><ControlUnitVersion>V2</ControlUnitVersion><ModelReference>LULC08</ModelReference><ModelVersion></ModelVersion>" };
            byte[] v250Trailer = new byte[11].Concat(Encoding.ASCII.GetBytes("LUCM18BL")).Concat(Ints(2, 8, 0, 3)).ToArray();
            yield return new object[] { TeSysUBackup(250, 224, new Dictionary<int, int> { { 223, 7 } }, v250Trailer), "<Base>Controller</Base><ControlUnitReference>LUCM18BL</ControlUnitReference><ControlUnitVersion>V3</ControlUnitVersion><ModelReference>LULC15</ModelReference><ModelVersion></ModelVersion>" };
        }

        [Theory]
        [MemberData(nameof(TeSysUBackups))]
        public void TeSysUBackupDecodesToXmlThatTheTeSysTSchemaAccepts(byte[] backup, string topology)
        {
            string path = Write("backup.ps2", backup);
            var decoder = new TeSysUPS2Decoder.TeSysUPS2FileDecoder();
            Assert.True(decoder.CanDecodePS2File(path, out string deviceType));
            Assert.Equal("TeSysU", deviceType);

            string xml = decoder.DecodePS2File(path);
            // The version is read back from the first four bytes, so one expected prefix covers
            // all three samples.
            uint version = BitConverter.ToUInt32(backup, 0);
            Assert.StartsWith("<KCONApplication><PowerSuiteInfo><PowerSuiteVersion>" + version + "</PowerSuiteVersion></PowerSuiteInfo><Topology>" + topology + "</Topology><Registerlist>", xml);
            // Only the version 250 sample sets a register (223 = 7), so only there is the closing
            // Register entry checked.
            if (version == 250)
            {
                Assert.EndsWith("<Register><Address>223</Address><LocalValue>7</LocalValue></Register></Registerlist></KCONApplication>", xml);
            }

            // An XML declaration is prepended before the output goes to TeSysTPS2FileDecoder. That
            // decoder must accept the file and return the body unchanged, which ties the TeSysU
            // output to what the TeSysT reader accepts.
            string tesysT = Write("tesyst.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + xml);
            var tesysTDecoder = new TeSysTPS2Decoder.TeSysTPS2FileDecoder();
            Assert.True(tesysTDecoder.CanDecodePS2File(tesysT, out deviceType));
            Assert.Equal("TeSysT", deviceType);
            Assert.Equal(xml, tesysTDecoder.DecodePS2File(tesysT));
        }

        [Fact]
        public void TeSysURefusesTooShortFile()
        {
            var decoder = new TeSysUPS2Decoder.TeSysUPS2FileDecoder();
            // A valid version 250 sample is 935 bytes, so this 4 + 896 + 34 = 934-byte file is one
            // byte short. Refusal leaves deviceType null and sets the last-error text. Decoding
            // 1000 zero bytes returns an empty string.
            Assert.False(decoder.CanDecodePS2File(Write("short.ps2", TeSysUBackup(250, 224, new Dictionary<int, int>(), new byte[34])), out string deviceType));
            Assert.Null(deviceType);
            Assert.Equal("Not a valid file", decoder.GetLastError());
            Assert.Equal("", decoder.DecodePS2File(Write("any.ps2", new byte[1000])));
        }

        [Theory]
        [InlineData("<Other><PowerSuiteInfo><PowerSuiteVersion>2</PowerSuiteVersion></PowerSuiteInfo><Registerlist/></Other>")]
        [InlineData("<KCONApplication><PowerSuiteInfo>")]
        public void TeSysTRefusesXmlTheSchemaRejects(string xml)
        {
            // One row has the wrong root element and the other is cut off mid-document. Both must
            // be refused with a null type, the last-error text and an empty decode result.
            var decoder = new TeSysTPS2Decoder.TeSysTPS2FileDecoder();
            string path = Write("tesyst.xml", xml);
            Assert.False(decoder.CanDecodePS2File(path, out string deviceType));
            Assert.Null(deviceType);
            Assert.Equal("Not a valid file", decoder.GetLastError());
            Assert.Equal("", decoder.DecodePS2File(path));
        }

        // ---- 015: TeSys Tera DeviceConfiguration ----

        [Theory]
        [InlineData("<DeviceConfiguration deviceType=\"TeSysTera\"><TopologyInformation><MainModule><MainModuleInfo reference=\"R1\" firmwareVersion=\"1.2\"/></MainModule><ExpansionModules><ExpansionModule><ExpansionModuleInfo id=\"1\" reference=\"E\"/></ExpansionModule></ExpansionModules></TopologyInformation><ParameterConfiguration><Parameter dataAddress=\"100\" functionCode=\"6\" value=\"12\"/></ParameterConfiguration></DeviceConfiguration>", true, "TeSysTera")]
        [InlineData("<DeviceConfiguration><TopologyInformation/></DeviceConfiguration>", false, "")]
        [InlineData("<Other deviceType=\"TeSysTera\"/>", false, null)]
        public void TeSysTeraGivesDeviceTypeAttribute(string xml, bool accepted, string expected)
        {
            // The three rows tell the out values apart. An accepted file gives the deviceType
            // attribute, a DeviceConfiguration root without the attribute is refused with an empty
            // string, and any other root is refused with null.
            var decoder = new TeSysTeraFileDecoder.TeSysTeraFileDecoder();
            Assert.Equal(accepted, decoder.CanDecodePS2File(Write("tera.xml", xml), out string deviceType));
            Assert.Equal(expected, deviceType);
        }

        // ---- 009: ATV212 PC software file ----

        [Fact]
        public void Atv212WrapsFileTextAndForgetsEarlierSuccess()
        {
            var decoder = new ATV212PCSoftConfRecovery.ATV212PCSoftRecovery();
            string path = Write("atv212.txt", "a<b & c");
            Assert.True(decoder.CanDecodePS2File(path, out string deviceType));
            Assert.Equal("ATV212", deviceType);
            // The file text is XML-escaped, so "a<b & c" becomes "a&lt;b &amp; c", and it is
            // wrapped after a DOCTYPE line ending in the platform newline.
            Assert.Equal("<!DOCTYPE PCSoftFileRecovery >" + Environment.NewLine + "<ATV212>a&lt;b &amp; c</ATV212>", decoder.DecodePS2File(path));

            // A missing file is refused with an empty type rather than an exception.
            Assert.False(decoder.CanDecodePS2File(Path.Combine(dir, "missing.txt"), out deviceType));
            Assert.Equal("", deviceType);

            // When the output file can't be written, DecodePS2File gives its failure result, not
            // the earlier file's output.
            string output = Path.Combine(Directory.GetParent(System.Windows.Forms.Application.LocalUserAppDataPath).FullName, "PCSoftFile.xml");
            // FileMode.Open needs PCSoftFile.xml to exist already. FileShare.None makes any other
            // open of the file fail until this stream is disposed, so the decode below cannot
            // write its output.
            using (new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.Equal("", decoder.DecodePS2File(Write("other.txt", "other")));
            }
        }

        // ---- 005: spreadsheet reader ----

        [Theory]
        [InlineData("book.xlsx")]
        [InlineData("book.xls")]
        public void SpreadsheetReaderGivesSheetCountAndActiveSheet(string name)
        {
            // Names ending in x get an XSSF (.xlsx) workbook and the others an HSSF (.xls) one, so
            // both formats go through the same reader.
            IWorkbook book = name.EndsWith("x") ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            foreach (string sheet in new[] { "First", "Second", "Third" })
            {
                book.CreateSheet(sheet);
            }
            // SetActiveSheet is zero-based, so index 1 is "Second", the name the reader must
            // report.
            book.SetActiveSheet(1);
            string path = Path.Combine(dir, name);
            using (var file = File.Create(path))
            {
                book.Write(file);
            }

            // The test calls OpenWorkbook before reading SheetCount and ActiveWorkSheet. For a
            // missing file, OpenWorkbook returns null instead of throwing.
            var reader = new SpreadsheetReader(path);
            Assert.NotNull(reader.OpenWorkbook());
            Assert.Equal(3, reader.SheetCount);
            Assert.Equal("Second", reader.ActiveWorkSheet.Name);
            Assert.Null(new SpreadsheetReader(Path.Combine(dir, "missing.xlsx")).OpenWorkbook());
        }
    }
}
