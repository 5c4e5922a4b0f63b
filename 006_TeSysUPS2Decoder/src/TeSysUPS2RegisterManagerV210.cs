/*
 * Reader for version-210 files. It reads 223 consecutive 32-bit values after the 4-byte header,
 * pairs them with addresses from the shared embedded resource, and, when decoded topology values
 * are unsupported, reads replacements from fixed positions counted back from the end of the file.
 * Those positions use the byte array saved by IsValidFile, so IsValidFile must run first. The
 * control unit version has no file fallback and defaults to V2.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class TeSysUPS2RegisterManagerV210 : TeSysUPS2RegisterManager
    {
        #region Private Variables
        private const string EMBEDDED_RESOURCE_NAME = "TeSysUPS2Decoder.TeSysUPS2RegisterSet.dat";
        /// <summary>
        /// 4 + 223 × 4 = 896 bytes, within the 900-byte minimum.
        /// </summary>
        private const int NUMBER_OF_REGISTER = 223;

        private byte[] data;
        #endregion

        #region Public Methods
        public override bool IsValidFile(byte[] data)
        {
            this.data = data;

            var isValidLength = data.Length >= 900;

            return isValidLength;
        }

        public override void ReadRegisterlist(byte[] data)
        {
            var address = 4;
            foreach (var registerAddress in GetTeSysUPS2RegAddressList())
            {
                var registerValue = BitConverter.ToUInt32(data, address);
                teSysUPS2RegisterInfoList.Add(new TeSysUPS2RegisterInfo(registerAddress, (int)registerValue));
                address += 4;
            }
        }
        #endregion

        #region Protected Methods
        protected override string ReadBaseReference()
        {
            var baseReference = base.ReadBaseReference();
            if (!GetSupportedBaseReferenceList().Contains(baseReference))
            {
                // The Int32 stored 12 bytes before the end is cast to TeSysUPS2BaseType; 1 gives
                // Starter, and a value outside 0 to 3 gives its digits, for example 7.
                var temp = BitConverter.ToInt32(data, data.Length - 12);
                baseReference = ((TeSysUPS2BaseType)temp).ToString();
            }

            base.baseReference = baseReference;

            return baseReference.ToUpper(CultureInfo.InvariantCulture);
        }

        protected override string ReadControlUnitReference()
        {
            controlUnitReference = base.ReadControlUnitReference();
            if (!GetSupportedControlUnitReferenceList().Contains(controlUnitReference))
            {
                // Getting the control unit reference from raw data.
                var upsControlUnitReference = Encoding.UTF8.GetString(
                    data, data.Length - 20, 8);

                this.controlUnitReference = upsControlUnitReference;
            }
            this.controlUnitReference = this.controlUnitReference.Replace("x", "X");
            return this.controlUnitReference.ToUpper(CultureInfo.InvariantCulture);
        }

        protected override string ReadControlUnitVersion()
        {
            this.controlUnitVersion = base.ReadControlUnitVersion();
            if (!GetSupportedControlUnitVersionList().Contains(this.controlUnitVersion))
            {
                // For example, V1.X from the calculator is unsupported and becomes V2.
                this.controlUnitVersion = "V2";
            }
            return this.controlUnitVersion.ToUpper(CultureInfo.InvariantCulture);
        }

        protected override string ReadModelReference()
        {
            this.modelReference = (base.ReadModelReference());
            // A blank model also triggers the fallback, although empty is in the supported list.
            if (!GetSupportedModelReferenceList().Contains(this.modelReference) ||
                this.modelReference.Equals(TeSysUPS2ModuleType.empty.ToString()))
            {
                // Getting Module Type from back up file.
                var temp = BitConverter.ToInt32(data, data.Length - 8);
                this.modelReference = ((TeSysUPS2ModuleType)temp).ToString();
            }

            return this.modelReference;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Takes the first 223 lines of the same resource that V0 and V250 read.
        /// </summary>
        private static List<int> GetTeSysUPS2RegAddressList()
        {
            List<int> teSysUPS2RegList = new List<int>();

            var teSysUPS2RegFileReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(EMBEDDED_RESOURCE_NAME));

            using (teSysUPS2RegFileReader)
            {
                for (int i = 0; i < NUMBER_OF_REGISTER; i++)
                {
                    var teSysUPS2RegAddress = int.Parse(teSysUPS2RegFileReader.ReadLine(), CultureInfo.InvariantCulture);
                    teSysUPS2RegList.Add(teSysUPS2RegAddress);
                }
            }
            return teSysUPS2RegList;
        }
        #endregion
    }
}
