/*
 * Builds the output XML. It reopens the file only to read its 4-byte version header, then places
 * that number, followed by the manager's topology and register nodes, under a KCONApplication
 * root. All topology and register data come from the manager populated during validation, not from
 * this second read.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    internal static class TeSysUPS2ToXMLConverter
    {
        public static string GetPS2DataAsXML(string ps2FilePath, TeSysUPS2RegisterManager teSysUPS2RegisterManager)
        {
            var teSysUPS2BackupXMLBuilder = new StringBuilder();

            using (var binaryReader = new BinaryReader(new FileStream(ps2FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                teSysUPS2BackupXMLBuilder.Append("<KCONApplication>");

                var binaryFileLength = binaryReader.BaseStream.Length;
                // The whole file is read again, but only the first four bytes are used below.
                var binaryFileContent = binaryReader.ReadBytes((int)binaryFileLength);

                var powerSuiteVersion = BitConverter.ToUInt32(binaryFileContent, 0);
                
                // Printed as a plain integer, for example 250 for a version-250 file.
                teSysUPS2BackupXMLBuilder.Append(GetPowerSuiteVersionXMLNode((int)powerSuiteVersion));
                teSysUPS2BackupXMLBuilder.Append(teSysUPS2RegisterManager.GetTopologyXMLNode());
                teSysUPS2BackupXMLBuilder.Append(teSysUPS2RegisterManager.GetRegisterlistXMLNode());

                teSysUPS2BackupXMLBuilder.Append("</KCONApplication>");
            }

            return teSysUPS2BackupXMLBuilder.ToString();

        }

        /// <summary>
        /// Wraps the number in PowerSuiteInfo and PowerSuiteVersion elements using invariant
        /// digits.
        /// </summary>
        private static string GetPowerSuiteVersionXMLNode(int powerSuiteVersion)
        {
            return "<PowerSuiteInfo>" +
                "<PowerSuiteVersion>" +
                powerSuiteVersion.ToString(CultureInfo.InvariantCulture) +
                "</PowerSuiteVersion>" +
                "</PowerSuiteInfo>";
        }
    }
}
