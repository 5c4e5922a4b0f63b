/*
 * Decoder entry point: CanDecodePS2File validates a file and keeps its path, a success flag and
 * the populated register manager, and DecodePS2File turns that stored state into XML.
 * DecodePS2File therefore produces output only after a successful CanDecodePS2File call; otherwise
 * it returns an empty string.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.IO;

    using IPS2Decoder.Decoders;

    public class TeSysUPS2FileDecoder : IPS2FileDecoder
    {
        #region Private Variables

        private bool isFileCanBeDecoded;
        private string ps2FilePath;
        private string lastError;

        private TeSysUPS2RegisterManager teSysUPS2RegisterManager;

        #endregion

        #region Public Methods
        public bool CanDecodePS2File(string filePath, out string deviceType)
        {
            // Reset on every call so that a failed check blocks decoding, even after an earlier
            // success.
            isFileCanBeDecoded = false;

            ps2FilePath = filePath;

            deviceType = null;

            if (TeSysUPS2FileValidator.IsValidTeSysUPS2File(filePath, ref teSysUPS2RegisterManager))
            {
                deviceType = "TeSysU";
                isFileCanBeDecoded = true;
            }
            else
            {
                this.lastError = "Not a valid file";
            }

            return this.isFileCanBeDecoded;
        }

        public string DecodePS2File(string filePath)
        {
            var xmlString = string.Empty;

            // The argument is only checked for existence; the XML is built from the path and
            // manager saved by CanDecodePS2File.
            if (File.Exists(filePath) && isFileCanBeDecoded && File.Exists(ps2FilePath))
            {
                try
                {
                    xmlString = TeSysUPS2ToXMLConverter.GetPS2DataAsXML(ps2FilePath, teSysUPS2RegisterManager);
                }
                catch (UnauthorizedAccessException)
                {
                    // The error text is returned in place of the XML.
                    xmlString = "Do not have required permission to read the file";
                }
                catch (PathTooLongException)
                {
                    xmlString = "File path is too long";
                }
            }

            return xmlString;
        }

        public string GetLastError()
        {
            return this.lastError;
        }
        #endregion
    }
}
