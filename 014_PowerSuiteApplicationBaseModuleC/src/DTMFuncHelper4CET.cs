using System.Collections;
using System.Xml;
using OEMFDTContainer.Runtime;

namespace PowerSuite.ApplicationBase.Module.Commands
{
    /// <summary>
    /// FDT function definition of a DTM: parses the function XML, validates it when a validator
    /// is given and exposes its Functions element.
    /// </summary>
    internal class DTMFuncHelper4CET
    {
        private readonly DTMFuncHelperFunctions4CET functions;

        /// <summary>
        /// Malformed XML, a schema violation or a missing Functions element throws.
        /// </summary>
        internal DTMFuncHelper4CET(string fdtXmlFunctions, FDTValidator validator)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(fdtXmlFunctions);
            if (validator != null)
            {
                validator.Validate(xmlDoc);
            }

            // "ns" stands for the namespace of the function XML itself, in which the helpers look
            // up Status, Icon, MimeType and OpenWith.
            var nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsMgr.AddNamespace("ns", xmlDoc.DocumentElement.NamespaceURI);

            var xmlFunctions = (XmlElement)xmlDoc.SelectSingleNode("descendant-or-self::ns:Functions", nsMgr);
            if (xmlFunctions == null)
            {
                throw new XmlException("The DTM function definition has no Functions element.");
            }
            functions = new DTMFuncHelperFunctions4CET(xmlFunctions, nsMgr);
        }

        internal DTMFuncHelperFunctions4CET Functions
        {
            get
            {
                return functions;
            }
        }
    }

    /// <summary>
    /// A DTM function: label, help and the function ID the host opens.
    /// </summary>
    internal class DTMFuncHelperFunction4CET : DTMFuncHelperBase4CET
    {
        private readonly string label = string.Empty;
        private readonly string functionId = string.Empty;

        internal DTMFuncHelperFunction4CET(XmlElement xmlFunc, XmlNamespaceManager nsMgr) : base(xmlFunc, nsMgr)
        {
            type = DTMFunctionType.Function;

            XmlAttribute attr = xmlFunc.GetAttributeNode("label");
            if (attr != null)
            {
                label = attr.Value;
            }

            attr = xmlFunc.GetAttributeNode("help");
            if (attr != null)
            {
                Help = attr.Value;
            }

            attr = xmlFunc.GetAttributeNode("functionId");
            if (attr != null)
            {
                functionId = attr.Value;
            }
        }

        internal string Label
        {
            get
            {
                return label;
            }
        }

        /// <summary>
        /// Functions report their function ID and help and leave appId untouched.
        /// </summary>
        protected override void SetData(ref string appId, ref string functionIdRef, ref string helpId)
        {
            functionIdRef = functionId;
            helpId = help;
        }
    }

    /// <summary>
    /// A DTM function that stands for one of the application's standard functions, named by its
    /// application ID.
    /// </summary>
    internal class DTMFuncHelperStandardFunction4CET : DTMFuncHelperFunction4CET
    {
        private readonly string appId = string.Empty;

        internal DTMFuncHelperStandardFunction4CET(XmlElement xmlFunc, XmlNamespaceManager nsMgr) : base(xmlFunc, nsMgr)
        {
            type = DTMFunctionType.StandardFunction;

            XmlAttribute attr = xmlFunc.GetAttributeNode("applicationId");
            if (attr != null)
            {
                appId = attr.Value;
            }
        }

        internal string AppId
        {
            get
            {
                return appId;
            }
        }

        protected override void SetData(ref string appIdRef, ref string functionIdRef, ref string helpId)
        {
            base.SetData(ref appIdRef, ref functionIdRef, ref helpId);
            appIdRef = appId;
        }
    }

    /// <summary>
    /// A group of DTM functions standing for one of the application's standard functions, named
    /// by its application ID.
    /// </summary>
    internal class DTMFuncHelperStandardFunctions4CET : DTMFuncHelperFunctions4CET
    {
        internal DTMFuncHelperStandardFunctions4CET(XmlElement xmlFunctions, XmlNamespaceManager nsMgr) : base(xmlFunctions, nsMgr)
        {
            type = DTMFunctionType.StandardFunctions;

            XmlAttribute attr = xmlFunctions.GetAttributeNode("applicationId");
            if (attr != null)
            {
                appId = attr.Value;
            }
        }

        internal ArrayList FunctionList
        {
            get
            {
                return DataList ?? new ArrayList();
            }
        }
    }
}
