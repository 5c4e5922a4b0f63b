/*
 * Implements the IPS2FileDecoder contract for device configuration XML: CanDecodePS2File reads the
 * whole file, deserializes it into the DeviceConfiguration tree and reports the deviceType
 * attribute, logging and rejecting any file that cannot be read or parsed.
 */
using IPS2Decoder.Decoders;
using System;
using System.Xml.Serialization;
using System.IO;

namespace TeSysTeraFileDecoder
{
    public class TeSysTeraFileDecoder : IPS2FileDecoder
    {
        private TeSysTeraDTMLogger.Logger _log = TeSysTeraDTMLogger.Logger.GetInstance;

        public bool CanDecodePS2File(string filePath, out string deviceType)
        {
            try
            {
                string filecontent = File.ReadAllText(filePath);
                // Deserialize throws if the root element is not an unqualified
                // DeviceConfiguration; the catch below turns that into a false result.
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceConfiguration));
                DeviceConfiguration conf = null;

                using (StringReader reader = new StringReader(filecontent))
                {
                    conf = (DeviceConfiguration)serializer.Deserialize(reader);

                    if (conf != null)
                    {
                        // A parsed file without a deviceType attribute yields false with an empty
                        // string, while failures yield false with null.
                        if (!string.IsNullOrEmpty(conf.DeviceType))
                        {
                            deviceType = conf.DeviceType;
                            return true;
                        }
                        else
                        {
                            deviceType = string.Empty;
                            return false;
                        }
                    }

                    deviceType = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers only see the false result.
                _log.Error("TeSysTeraFileDecoder : CanDecodePS2File : " + ex.Message, TeSysTeraDTMLogger.LogType.Error);
                deviceType = null;
                return false;
            }
        }

        public string DecodePS2File(string filePath)
        {
            return " ";
        }

        public string GetLastError()
        {
            return string.Empty;
        }
    }
}
