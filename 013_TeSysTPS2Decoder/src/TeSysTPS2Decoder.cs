using System;

namespace TeSysTPS2Decoder
{
    using System.IO;
    using IPS2Decoder;
    using IPS2Decoder.Decoders;
    using System.Xml.Schema;
    using System.Xml;
    using System.Reflection;

    /// <summary>
    /// This decoder will decode the TeSysTPS2
    /// </summary>
    public class TeSysTPS2FileDecoder : IPS2FileDecoder
    {
        /// <summary>
        /// specific for the device
        /// </summary>
        private bool isFileCanBeDecoded;
        /// <summary>
        /// Specific for the device
        /// </summary>
        string ps2FilePath;
        /// <summary>
        /// Holds the last error
        /// </summary>
        string lastError;
        public bool CanDecodePS2File(string filePath, out string deviceType)
        {
            // Clean any previous state
            this.isFileCanBeDecoded = false;
            // This path is stored so DecodePS2File reads the file that was validated.
            this.ps2FilePath = filePath;
            deviceType = null;

            if (TeSysTPS2FileValidator.IsValidTeSysTPS2File(filePath))
            {
                deviceType = "TeSysT";
                this.isFileCanBeDecoded = true;
            }
            else
            {
                this.lastError="Not a valid file";
            }
            return isFileCanBeDecoded;
        }

        public string DecodePS2File(string filePath)
        {
            var outXml = string.Empty;

            // Content is always read from the path stored by the last CanDecodePS2File call. The
            // argument is only checked for existence. Returns an empty string unless that call
            // succeeded and both files exist.
            if (File.Exists(filePath) && this.isFileCanBeDecoded && File.Exists(this.ps2FilePath))
            {
                try
                {
                    outXml = File.ReadAllText(this.ps2FilePath);
                    // Only this exact declaration text is removed. A header with other quoting,
                    // casing or encoding stays in the output.
                    outXml = outXml.Replace(@"<?xml version=""1.0"" encoding=""utf-8""?>", string.Empty).Trim();
                    
                }
                catch(UnauthorizedAccessException)
                {
                   // Read failures return a message string in place of the XML. Other exceptions
                   // propagate to the caller.
                   outXml="Do not have required permission to read the file";
                }
                catch(PathTooLongException)
                {
                    outXml="File path is too long";
                }
            }

            return outXml;
        }

        public string GetLastError()
        {
            return lastError;
        }
    }

    /// <summary>
    /// validation of the xml files. Important for File compatiablity verification.
    /// </summary>
    static class TeSysTPS2FileValidator
    {
        /// <summary>
        /// Embedded schema name
        /// </summary>
        const string EMBEDDED_TESYSTPS2SCHEMA = "TeSysTPS2Decoder.TeSysTPS2File.xsd"; 
        /// <summary>
        /// flag that indicates whether the read file is valid or not
        /// </summary>
        static bool isValidTeSysTPS2File;

        public static bool IsValidTeSysTPS2File( string filePath )
        {

            Assembly me = Assembly.GetExecutingAssembly();
            XmlSchema  schema = null;
            XmlReader reader = null;
            try
            {
                // The flag is static and shared across calls, so it is reset before each
                // validation.
                isValidTeSysTPS2File = false;

                // The name must match the manifest resource name of the embedded schema. If it
                // does not, the stream is null, the StreamReader constructor throws, and the
                // general catch returns false.
                using (StreamReader streamReader = new StreamReader(me.GetManifestResourceStream(EMBEDDED_TESYSTPS2SCHEMA)))
                {
                    schema = XmlSchema.Read(streamReader, TeSysTPS2SchemaValidationCallback);
                }

                if( schema != null )
                {
                    XmlReaderSettings setting = new XmlReaderSettings();
                    setting.Schemas.Add(schema);
                    setting.ValidationType = ValidationType.Schema;
                    reader = XmlReader.Create(filePath, setting);
                    // With no resolver, the document does not resolve external references.
                    XmlDocument document = new XmlDocument()
                    {
                        XmlResolver = null
                    };
                    // The reader settings have no validation handler, so a schema violation during
                    // Load throws XmlSchemaValidationException. The result then stays false.
                    document.Load(reader);

                    ValidationEventHandler eventHandler = new ValidationEventHandler(TeSysTPS2FileValidationCallback);
                    isValidTeSysTPS2File = true;
                    document.Validate(eventHandler);
                }
            }
            catch( XmlSchemaValidationException )
            {
                // An error occurred while validating the xml
            }
            catch( XmlSchemaException )
            {
                // An error occurred while validating the schema
            }
            catch
            {
                // We do not need to worry about the exception type
            }
            finally
            {
                // Closing here releases the input file even when loading or validation throws.
                if( reader != null)
                    reader.Close();
            }

            return isValidTeSysTPS2File;
        }

        /// <summary>
        /// Capture the internal xsd validation errors
        /// </summary>
        private static void TeSysTPS2SchemaValidationCallback(object sender, ValidationEventArgs args)
        {
            // The xsd has some error
            isValidTeSysTPS2File = false;
        }

        /// <summary>
        /// Capture the xml validation errors
        /// </summary>
        private static void TeSysTPS2FileValidationCallback(object sender, ValidationEventArgs args)
        {
            // The input file is not in the expected schema
            isValidTeSysTPS2File = false;
        }
    }
    
}
