/*
 * Wraps an existing file's raw text as the escaped content of an ATV212 element, saves it as
 * PCSoftFile.xml in the per-user application data folder, and reads it back as an XML string.
 * CanDecodePS2File only checks that the path exists. DecodePS2File performs the write-then-read
 * round trip through WriteData.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using IPS2Decoder.Decoders;

namespace ATV212PCSoftConfRecovery
{
    public class ATV212PCSoftRecovery : IPS2FileDecoder
    {
        #region Variables

        private bool fileCanBeDecoded;
        /// <summary>
        /// Path of the intermediate XML file, overwritten on each decode.
        /// </summary>
        private string pcSoftFilePath;

        #endregion

        #region IPS2FileDecoder Members

        /// <summary>
        /// Any existing file is accepted and labeled ATV212; its content is not inspected.
        /// </summary>
        public bool CanDecodePS2File(string filePath, out string deviceType)
        {
            deviceType = string.Empty;
            fileCanBeDecoded = false;

            if (File.Exists(filePath))
            {
                deviceType = "ATV212";
                fileCanBeDecoded = true;
            }

            return fileCanBeDecoded;
        }

        public string DecodePS2File(string filePath)
        {
            string fileContent = string.Empty;
            if (File.Exists(filePath))
            {
                //check the app data folder if not exist create it
                string appDataFolder = string.Empty;
                DirectoryInfo appDataFolderInfo = new DirectoryInfo(Application.LocalUserAppDataPath);
                if (appDataFolderInfo != null)
                    appDataFolder = appDataFolderInfo.Parent.FullName;

                if (!Directory.Exists(appDataFolder))
                    Directory.CreateDirectory(appDataFolder);

                pcSoftFilePath = System.IO.Path.Combine(appDataFolder, "PCSoftFile.xml");

                string pcSoftFileContent = File.ReadAllText(filePath);

                try
                {
                    WriteData(pcSoftFilePath, pcSoftFileContent);
                    // The declaration is stripped, so the result starts with the doctype; any
                    // write or read failure leaves fileContent empty.
                    fileContent = System.IO.File.ReadAllText(pcSoftFilePath).Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", string.Empty).Trim();
                }
                catch (Exception)
                {
                }
            }

            return fileContent;
        }

        /// <summary>
        /// Errors are not recorded; a failed decode shows only as an empty result.
        /// </summary>
        public string GetLastError()
        {
            return string.Empty;
        }

        public void WriteData(string filePath, string fileContent)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                // The doctype must precede the root element, so it is written first.
                writer.WriteDocType("PCSoftFileRecovery", null, null, null);           
                writer.WriteStartElement("ATV212");
                // WriteString escapes characters such as < and &, so XML source text becomes plain
                // element content.
                writer.WriteString(fileContent);
                writer.WriteEndElement();

                writer.Flush();
                writer.Close();          
            }
        }

        #endregion
    }
}
