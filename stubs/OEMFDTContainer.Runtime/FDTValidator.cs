// Stand-in for the FDT host's container runtime, used by 014: validates FDT XML against the
// schemas (*.xsd) found in the schema folder. With no schema there, every document passes.
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace OEMFDTContainer.Runtime
{
    public class FDTValidator
    {
        private readonly XmlSchemaSet schemas = new XmlSchemaSet();

        /// <summary>
        /// The second argument is kept for the host's signature; the stand-in has no use for it.
        /// </summary>
        public FDTValidator(string schemaPath, bool unused)
        {
            if (Directory.Exists(schemaPath))
            {
                foreach (string file in Directory.GetFiles(schemaPath, "*.xsd"))
                {
                    schemas.Add(null, file);
                }
            }
        }

        /// <summary>
        /// Throws XmlSchemaValidationException when the document breaks a schema of the folder.
        /// </summary>
        public void Validate(XmlDocument document)
        {
            if (schemas.Count == 0)
            {
                return;
            }
            document.Schemas = schemas;
            document.Validate(null);
        }
    }
}
