/*
 * Abstract base for the version-specific readers. A subclass checks the file length and fills
 * teSysUPS2RegisterInfoList, then ReadTopology derives five topology strings from those registers
 * through TeSysUPS2TopologyCalculator and stores them in protected fields. The two XML methods
 * only serialize that stored state, so they give meaningful output only after ReadRegisterlist and
 * ReadTopology have run. Subclasses override the Read hooks to replace unsupported decoded values
 * with fallbacks taken from the raw file.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    internal abstract class TeSysUPS2RegisterManager
    {
        /// <summary>
        /// Filled in file order by ReadRegisterlist and never cleared here; the calculator returns
        /// the first entry that matches an address.
        /// </summary>
        protected List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList = new List<TeSysUPS2RegisterInfo>();

        protected string baseReference;
        protected string controlUnitReference;
        protected string controlUnitVersion;
        protected string modelReference;
        protected string modelVersion;

        public abstract bool IsValidFile(byte[] data);
        public abstract void ReadRegisterlist(byte[] data);

        /// <summary>
        /// Each hook writes its own field and the returned strings are discarded, so the XML shows
        /// the stored field, which can differ in case from the returned value.
        /// </summary>
        public virtual void ReadTopology()
        {
            ReadBaseReference();
            ReadControlUnitReference();
            ReadControlUnitVersion();
            ReadModelReference();
            ReadModelVersion();
        }

        /// <summary>
        /// All four of base, control unit reference, control unit version and model reference must
        /// appear in the fixed lists; model version is not checked. Matching is exact and
        /// case-sensitive, so LUB12 matches but Lub12 does not.
        /// </summary>
        public virtual bool IsSupportedTopology()
        {
            if (GetSupportedBaseReferenceList().Contains(baseReference) &&
                GetSupportedControlUnitReferenceList().Contains(controlUnitReference) &&
                GetSupportedControlUnitVersionList().Contains(controlUnitVersion) &&
                GetSupportedModelReferenceList().Contains(modelReference))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fixed element order; a null field appends nothing and leaves an empty element.
        /// </summary>
        public string GetTopologyXMLNode()
        {
            var teSysUPS2TopologyBuilder = new StringBuilder();
            teSysUPS2TopologyBuilder.Append("<Topology>");
            teSysUPS2TopologyBuilder.Append("<Base>");
            teSysUPS2TopologyBuilder.Append(baseReference);
            teSysUPS2TopologyBuilder.Append("</Base>");
            teSysUPS2TopologyBuilder.Append("<ControlUnitReference>");
            teSysUPS2TopologyBuilder.Append(controlUnitReference);
            teSysUPS2TopologyBuilder.Append("</ControlUnitReference>");
            teSysUPS2TopologyBuilder.Append("<ControlUnitVersion>");
            teSysUPS2TopologyBuilder.Append(controlUnitVersion);
            teSysUPS2TopologyBuilder.Append("</ControlUnitVersion>");
            teSysUPS2TopologyBuilder.Append("<ModelReference>");
            teSysUPS2TopologyBuilder.Append(modelReference);
            teSysUPS2TopologyBuilder.Append("</ModelReference>");
            teSysUPS2TopologyBuilder.Append("<ModelVersion>");
            teSysUPS2TopologyBuilder.Append(modelVersion);
            teSysUPS2TopologyBuilder.Append("</ModelVersion>");
            teSysUPS2TopologyBuilder.Append("</Topology>");

            return teSysUPS2TopologyBuilder.ToString();
        }

        /// <summary>
        /// One Register element per list entry, in the order they were read. A file value above
        /// int.MaxValue was cast to a negative int and prints with a minus sign.
        /// </summary>
        public string GetRegisterlistXMLNode()
        {
            var teSysUPS2RegList = new StringBuilder();
            teSysUPS2RegList.Append("<Registerlist>");
            foreach(var teSysUPS2RegInfo in teSysUPS2RegisterInfoList)
            {
                teSysUPS2RegList.Append("<Register>");
                teSysUPS2RegList.Append("<Address>");
                teSysUPS2RegList.Append(teSysUPS2RegInfo.Address.ToString(CultureInfo.InvariantCulture));
                teSysUPS2RegList.Append("</Address>");
                teSysUPS2RegList.Append("<LocalValue>");
                teSysUPS2RegList.Append(teSysUPS2RegInfo.Value.ToString(CultureInfo.InvariantCulture));
                teSysUPS2RegList.Append("</LocalValue>");
                teSysUPS2RegList.Append("</Register>");
            }
            teSysUPS2RegList.Append("</Registerlist>");

            return teSysUPS2RegList.ToString();
        }
        #region Protected Methods
        protected virtual string ReadBaseReference()
        {
            // The calculator returns an empty string for an unknown base and model pair, so this
            // field stays empty unless a subclass substitutes a value.
            baseReference = TeSysUPS2TopologyCalculator.GetBaseReference(teSysUPS2RegisterInfoList).ToUpper(CultureInfo.InvariantCulture);
            return baseReference;
        }
        protected virtual string ReadControlUnitReference()
        {
            this.controlUnitReference = TeSysUPS2TopologyCalculator.GetControlUnitReference(teSysUPS2RegisterInfoList);
            // Only a lowercase x is replaced in the stored value, so LUCMx6BL becomes LUCMX6BL and
            // matches the supported list; the fully uppercased string is returned but not stored.
            this.controlUnitReference = this.controlUnitReference.Replace("x", "X");
            return this.controlUnitReference.ToUpper(CultureInfo.InvariantCulture);
        }

        protected virtual string ReadControlUnitVersion()
        {
            // The calculator's V1.x is stored as V1.X after uppercasing.
            controlUnitVersion = TeSysUPS2TopologyCalculator.GetControlUnitVersion(teSysUPS2RegisterInfoList).ToUpper(CultureInfo.InvariantCulture);
            return controlUnitVersion;
        }

        protected virtual string ReadModelReference()
        {
            // Not uppercased, so the placeholder empty stays lowercase and still matches the
            // supported list entry.
            modelReference = TeSysUPS2TopologyCalculator.GetModelReference(teSysUPS2RegisterInfoList);
            return modelReference;
        }

        protected virtual string ReadModelVersion()
        {
            // A register value of 32 gives V3.2; a one-digit value gives an empty string.
            modelVersion = TeSysUPS2TopologyCalculator.GetModelVersion(teSysUPS2RegisterInfoList).ToUpper(CultureInfo.InvariantCulture);
            return modelVersion;
        }

        /// <summary>
        /// Each of these list methods builds a new list on every call.
        /// </summary>
        protected static List<string> GetSupportedBaseReferenceList()
        {
            return new List<String> 
            {
               "LUB12",
               "LUB32"
            };
        }

        protected static List<string> GetSupportedControlUnitReferenceList()
        {
            return new List<String>
            {
                "LUCMX6BL",
                "LUCM1XBL",
                "LUCM05BL",
                "LUCM12BL",
                "LUCM18BL",
                "LUCM32BL"
            };
        }

        protected static List<string> GetSupportedControlUnitVersionList()
        {
            return new List<String>
            {
                "V3.3",
                "V3.2"
            };
        }

        protected static List<string> GetSupportedModelReferenceList()
        {
            // Includes the placeholder empty, so a blank model counts as supported here; LULC032
            // and LUFC14 from TeSysUPS2ModuleType are absent and count as unsupported.
            return new List<string>
            {
                "empty",
                "LULC031",
                "LULC033",
                "LULC08",
                "LULC09",
                "LULC07",
                "LULC15"
            };
        }
        #endregion
    }
}
