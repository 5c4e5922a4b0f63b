using System.Diagnostics;
using OEMFDTContainer.Runtime;
using PowerSuite.ApplicationBase.Interface.Services;

namespace PowerSuite.ApplicationBase.Module.Services
{
    /// <summary>
    /// The module's project service: where the FDT schemas are, and opening what a DTM menu entry
    /// names.
    /// </summary>
    public class ProjectService : IProjectService
    {
        private readonly string schemaPath;

        public ProjectService(string schemaPath)
        {
            this.schemaPath = schemaPath;
        }

        /// <summary>
        /// Folder holding the FDT schemas the DTM function XML is validated against.
        /// </summary>
        public string SchemaPath
        {
            get
            {
                return schemaPath;
            }
        }

        /// <summary>
        /// A document ID "path;mime-type" opens the document with the program registered for it,
        /// "path;program" with the named program. Any other ID is a DTM function, which the host
        /// opens.
        /// </summary>
        public void DisplayFunction(string dtmType, string functionId)
        {
            int split = functionId.LastIndexOf(';');
            if (split < 0)
            {
                FDTContainer.OpenFunction(dtmType, functionId);
                return;
            }

            string path = functionId.Substring(0, split);
            string openWith = functionId.Substring(split + 1);
            if (openWith.Contains("/"))
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            else
            {
                Process.Start(openWith, "\"" + path + "\"");
            }
        }
    }
}
