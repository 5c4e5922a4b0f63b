/*
 * Works out which drive product a configuration package file belongs to. CanDecodePS2File reads a
 * .cfg or .bki file, unzips it into entries keyed by bare file name, then expands the "Conf.pck"
 * entry into the files it bundles. Both steps run in that order through two shared dictionaries,
 * the second built from the first. GetDeviceTypeInfo then reads a two-byte code and a
 * four-character name from the "PrdConfigPackCompat.cfg" data and maps them to a device type
 * string. When SupportedProductCards is set, a matching key from it replaces that string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using IPS2Decoder.Decoders;


namespace ATVProcessDecoder
{
    /// <summary>
    /// Decoder state lives in the two dictionaries, which each call to CanDecodePS2File rebuilds,
    /// so one instance holds the result of the last file decoded only.
    /// </summary>
    public class ATVProcessDecoder : IPS2FileDecoderExtension, IPS2FileDecoder
    {
        /// <summary>
        /// Both patterns are tested on the four characters at offsets 8 to 11 of the compatibility
        /// data, so in practice they match only the exact texts "ATV6" and "ATS4".
        /// </summary>
        private readonly Regex regexNera = new Regex("ATV6.*");
        // Bug fix 646037 - PC-Soft: Import - program type correct identification
        // Bug fix 688598 - Import ATS480 file: import fails because the product is wrongly identified ATV61/71
        private readonly Regex regexAts480 = new Regex("ATS4.*");

        #region fields
        /// <summary>
        /// Zip entries keyed by the part of the entry name after the last '/', filled by
        /// UnZipTheConfPackageFile.
        /// </summary>
        private Dictionary<string, byte[]> _dictionaryOfUploadedFilesAndData;
        /// <summary>
        /// Flattened view built by DecodeThePckAndCompatibilityFiles: files unpacked from
        /// "Conf.pck" plus every other zip entry, keyed by name.
        /// </summary>
        private Dictionary<string, byte[]> _dictionaryOfFileNameAndData;
        #endregion

        #region constants
        /// <summary>
        /// GetDeviceTypeInfo matches 76 and 26956 as literals, together with 68 and 26948, and maps
        /// all four to "ATV9xx".
        /// </summary>
        private const int FortisShadowC1Ct = 76;
        private const int FortisShadowC1CtInternal = 26956;
        /// <summary>
        // An internal c1 is introduced as 6000C is same as 6000
        /// </summary>
        private const int Atv6000CC1Ct = 77;
        /// <summary>
        /// The switch in GetDeviceTypeInfo matches 77 and 26957 as literals and maps both to
        /// "ATV6000C".
        /// </summary>
        private const int Atv6000CC1CtInternal = 26957;
        #endregion

        // Global Instance Data
        public Dictionary<string, List<string>> SupportedProductCards { get; set; }

        #region Decoder Specific Methods

        /// <summary>
        /// Returns the first key whose list holds the decimal code and which starts with the
        /// four-character device name, ignoring case. The result is null when nothing matches,
        /// because FirstOrDefault yields a default pair.
        /// </summary>
        private string GetKeyFromSupportedProductCards(string c1Ct, byte[] importedCompatData)
        {
            string deviceName = GetDeviceName(importedCompatData);
            return
                SupportedProductCards.FirstOrDefault(
                    kvp => kvp.Value.Contains(c1Ct) && kvp.Key.StartsWith(deviceName, StringComparison.InvariantCultureIgnoreCase)).Key;
        }

        #endregion

        #region Public methods for PackageDecoder
        /// <summary>
        /// Check if the specified file belongs to the device
        /// </summary>
        /// <param name="filePath">File Path to check if the file belongs to the device</param>
        /// <param name="deviceType">The Device Type that is detected</param>
        /// <returns>True if the file belongs to the device, False if it does not. Default is string.Empty</returns>
        public bool CanDecodePS2File(string filePath, out string deviceType)
        {
            // The method returns false when the file is missing, has another extension or is
            // empty. It also returns false when the zip holds fewer than three entries, lacks
            // "Conf.pck", or has no non-empty "PrdConfigPackCompat.cfg". A true result can still
            // come with an empty deviceType if the code is not recognised.
            bool retVal = false;
            // Default value
            deviceType = string.Empty;
            try
            {
                FileInfo fi = new FileInfo(filePath);
                if (true == fi.Exists)
                {
                    // For the LO download, cfg file is directly downloaded through file transfer server.
                    if (fi.Extension.Equals(".cfg", StringComparison.InvariantCultureIgnoreCase)
                        || fi.Extension.Equals(".bki", StringComparison.InvariantCultureIgnoreCase))
                    {
                        byte[] ConfigPackageFileData = File.ReadAllBytes(filePath);
                        if (ConfigPackageFileData.Length > 0)
                        {
                            // Unzip the Configuration Package file
                            UnZipTheConfPackageFile(ConfigPackageFileData);

                            // This step must follow the unzip, since it reads
                            // _dictionaryOfUploadedFilesAndData. It is true only when a "Conf.pck"
                            // entry was found.
                            retVal = DecodeThePckAndCompatibilityFiles();

                            if (retVal)
                            {
                                if (null != _dictionaryOfFileNameAndData && _dictionaryOfFileNameAndData.ContainsKey("PrdConfigPackCompat.cfg"))
                                {
                                    // Get the Importe Project Data
                                    byte[] ImportedCompatData = _dictionaryOfFileNameAndData["PrdConfigPackCompat.cfg"];
                                    if ((null != ImportedCompatData) && (ImportedCompatData.Length > 0))
                                        deviceType = GetDeviceTypeInfo(ImportedCompatData);
                                    else
                                        retVal = false;
                                }
                                else
                                    retVal = false;
                            }
                        }
                    }
                }
            }
            catch (Exception /*e*/)
            {
                // Exceptions, such as bad zip data or an invalid length inside Conf.pck, reach the
                // caller unchanged.
                throw;
            }

            return retVal;
        }

        public string DecodePS2File(string filePath)
        {
            // Returns a single space for any path, without reading the file.
            return " ";
        }

        /// <summary>
        /// Get the Last Error Description.
        /// </summary>
        /// <returns>Error as String
        ///          If all is well, DR_OK_TO_CONTINUE else the desccription of the error would be displayed"
        /// </returns>
        public string GetLastError()
        {
            return string.Empty;
        }

        #endregion

        #region Private Methods

        private void UnZipTheConfPackageFile(byte[] confPackageFileData)
        {
            // The dictionary is replaced on every call, so entries from an earlier package do not
            // remain.
            using (ZipInputStream zipStreamAssetFile = new ZipInputStream(new MemoryStream(confPackageFileData)))
            {
                _dictionaryOfUploadedFilesAndData = new Dictionary<string, byte[]>();

                //Next we iterate through the entries in the zipfile and download each file
                while (zipStreamAssetFile.GetNextEntry() is ZipEntry zipEntry)
                {
                    if (!zipEntry.IsDirectory && null != zipEntry.FileName)
                    {
                        // The directory part is dropped, so "cfg/Conf.pck" is stored as
                        // "Conf.pck". Two entries with the same bare name keep only the first.
                        int fileNameIndex = zipEntry.FileName.LastIndexOf("/", StringComparison.Ordinal);
                        string filename = zipEntry.FileName;
                        if (fileNameIndex != -1)
                        {
                            // To skip the backslash
                            fileNameIndex++;
                            filename = zipEntry.FileName.Substring(fileNameIndex, zipEntry.FileName.Length - fileNameIndex);
                        }
                        try
                        {

                            if (!_dictionaryOfUploadedFilesAndData.ContainsKey(filename))
                            {
                                byte[] localFileData = new byte[zipEntry.UncompressedSize];
                                int totalRead = 0;
                                int bytesRead;
                                // Read can return fewer bytes than asked for, so the loop keeps
                                // reading until the buffer is full or the stream ends.
                                while (totalRead < localFileData.Length && (bytesRead = zipStreamAssetFile.Read(localFileData, totalRead, localFileData.Length - totalRead)) > 0)
                                    totalRead += bytesRead;
                                _dictionaryOfUploadedFilesAndData.Add(filename, localFileData);
                            }
                        }
                        catch (Exception)
                        {
                            // A failure while reading an entry stops the unzip, and the entries
                            // collected so far are kept.
                            return;
                        }
                    }
                }
            }
        }

        private string GetDeviceTypeInfo(byte[] importedCompatData)
        {
            string deviceType = string.Empty;
            // Get the C1 CT
            if ((null != importedCompatData) && (importedCompatData.Length > 0x1C))
            {
                // Get the product reference as product code.
                byte[] C1Ct = new byte[2] { 0x00, importedCompatData[0x1C] };
                C1Ct[0x00] = importedCompatData[0x1B];
                // The byte at 0x1B is the low byte on a little-endian machine. For example, 0x4B
                // at 0x1B and 0x00 at 0x1C give 75, which maps to "ATV6000".
                UInt16 c1ct = BitConverter.ToUInt16(C1Ct, 0);

                switch (c1ct)
                {
                    // Each case pairs a small code with a larger one, and both map to the same
                    // device type string.
                    case 65:
                    case 26945:
                        // For any new Product to be added, obtain the C1 Ct from the 4 Character of the Device Name.
                        deviceType = GetDeviceType(importedCompatData);
                        break;
                    case 68:
                    case 76:
                    case 26948:
                    case 26956:
                        deviceType = "ATV9xx";
                        break;
                    case 73:
                    case 26953:
                        deviceType = "ATV99x";
                        break;
                    case 69:
                    case 26949:
                        deviceType = "AFE";
                        break;
                    case 74:
                    case 26954:
                        deviceType = "AVL";
                        break;
                    case 70:
                    case 26950:
                        deviceType = "ATV340";
                        break;
                    case 75:
                    case 26955:
                        deviceType = "ATV6000";
                        break;
                    case 77:
                    case 26957:
                        deviceType = "ATV6000C";
                        break;
                    case 79:
                    case 26959:
                        deviceType = "ATS490";
                        break;
                    case 66:
                    case 26946:
                        deviceType = "ATS430";
                        break;
                    default:
                        deviceType = string.Empty;
                        break;
                }

                // A key from SupportedProductCards overrides the switch result only when one
                // matches both the code and the device name. Otherwise the switch result stands,
                // even if it is empty.
                if ((null != SupportedProductCards) && (SupportedProductCards.Count > 0))
                {
                    string key = GetKeyFromSupportedProductCards(c1ct.ToString(), importedCompatData);
                    if (false == string.IsNullOrEmpty(key))
                        deviceType = key;
                }
            }

            return deviceType;
        }

        private string GetDeviceType(byte[] importedCompatData)
        {
            string deviceType = string.Empty;
            // Bytes 8 to 11 are turned into characters one by one, so the data must be at least 12
            // bytes long. The caller's check on 0x1C ensures this.
            for (int i = 8; i <= 11; i++)
            {
                deviceType += Convert.ToChar(importedCompatData[i]);
            }
            // Bug Fix for 647728- ATV6xx to ATS4xx downloads
            if (regexAts480.IsMatch(deviceType))
            {
                return "ATS480";
            }
            //Bug Fix for 611436 - Unable to Upload using Datalink LO
            //For the NERA, the CC file does not provide any information about the product type
            if (regexNera.IsMatch(deviceType))
            {
                return "ATV6xx";
            }
            return string.Empty;
        }

        private bool DecodeThePckAndCompatibilityFiles()
        {
            bool retVal = false;
            _dictionaryOfFileNameAndData = new Dictionary<string, byte[]>();
            // Fewer than three zip entries leaves the result dictionary empty and the return value
            // false.
            if ((null != _dictionaryOfUploadedFilesAndData) && (_dictionaryOfUploadedFilesAndData.Count >= 3))
            {
                // Check for the .pck file in the list of files
                foreach (var kvp in _dictionaryOfUploadedFilesAndData)
                {
                    if (kvp.Key.Equals("Conf.pck"))
                    {
                        retVal = true;
                        byte[] pckFileData = kvp.Value;
                        // Conf.pck is a run of records, each made of a one-byte name length, the
                        // ASCII name, a four-byte big-endian data length, and then the data.
                        int pckWritePos = 0;
                        while (pckWritePos < pckFileData.Length)
                        {
                            byte fileNameLength = pckFileData[pckWritePos];
                            // Get the File Name
                            byte[] fileName = new byte[fileNameLength];
                            pckWritePos++;
                            Array.Copy(pckFileData, pckWritePos, fileName, 0, fileName.Length);
                            string strFileName = Encoding.ASCII.GetString(fileName);
                            pckWritePos += fileNameLength;

                            // Get the File Length
                            byte[] length = new byte[4];
                            Array.Copy(pckFileData, pckWritePos, length, 0, length.Length);
                            // Reversing the bytes turns the big-endian length into the order
                            // BitConverter reads on a little-endian machine. For example, 00 00 01
                            // 02 gives 258.
                            Array.Reverse(length);
                            UInt32 fileLength = BitConverter.ToUInt32(length, 0);
                            pckWritePos += length.Length;
                            // The declared length is checked against the bytes left, so a record
                            // cannot claim more data than the package holds.
                            if (fileLength > (UInt32)(pckFileData.Length - pckWritePos))
                                throw new InvalidDataException("File length in Conf.pck exceeds the package data.");

                            // Get the File Data
                            byte[] fileData = new byte[fileLength];
                            Array.Copy(pckFileData, pckWritePos, fileData, 0, fileData.Length);
                            pckWritePos += fileData.Length;

                            // Store the Data
                            strFileName = strFileName.Trim('\0');
                            strFileName = strFileName.TrimStart('/');
                            if (false == _dictionaryOfFileNameAndData.ContainsKey(strFileName))
                                _dictionaryOfFileNameAndData.Add(strFileName, fileData);
                        }
                    }
                    else
                    {
                        // Entries other than Conf.pck are copied as they are. Whichever entry with
                        // a given name is added first is the one kept.
                        if (false == _dictionaryOfFileNameAndData.ContainsKey(kvp.Key))
                            _dictionaryOfFileNameAndData.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Produces the same four characters as GetDeviceType without mapping them;
        /// GetKeyFromSupportedProductCards matches keys against them.
        /// </summary>
        private string GetDeviceName(byte[] importedCompatData)
        {
            string deviceType = string.Empty;
            for (int i = 8; i <= 11; i++)
            {
                deviceType += Convert.ToChar(importedCompatData[i]);
            }
            return deviceType;
        }

        #endregion
    }
}
