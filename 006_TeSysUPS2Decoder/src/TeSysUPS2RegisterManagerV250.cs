/*
 * Reader for version-250 files. It reads 224 consecutive 32-bit values after the header, pairs
 * them with the shared resource addresses, and takes fallbacks for base, control unit reference,
 * control unit version and model from fixed positions counted back from the end of the file.
 * Unlike the other readers, the control unit version fallback also comes from the file.
 * IsValidFile saves the byte array these fallbacks read, so it must run first.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class TeSysUPS2RegisterManagerV250 : TeSysUPS2RegisterManager
    {
        #region Private Variables
        private const string EMBEDDED_RESOURCE_NAME = "TeSysUPS2Decoder.TeSysUPS2RegisterSet.dat";
        /// <summary>
        /// 4 + 224 × 4 = 900 bytes, within the 935-byte minimum.
        /// </summary>
        private const int NUMBER_OF_REGISTER = 224;

        private byte[] data;
        #endregion

        #region Public Methods
        public override bool IsValidFile(byte[] data)
        {
            this.data = data;

            var isValidLength = data.Length >= 935;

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
            this.baseReference = base.ReadBaseReference();
            if (!GetSupportedBaseReferenceList().Contains(this.baseReference))
            {
                // The Int32 stored 16 bytes before the end is cast to TeSysUPS2BaseType; 2 gives
                // Controller, and undefined values give their digits. The value is stored without
                // uppercasing and returned uppercased.
                var temp = BitConverter.ToInt32(data, data.Length - 16);
                this.baseReference = ((TeSysUPS2BaseType)temp).ToString();
            }

            return this.baseReference.ToUpper(CultureInfo.InvariantCulture);
        }

        protected override string ReadControlUnitReference()
        {
            this.controlUnitReference = base.ReadControlUnitReference();
            if (!GetSupportedControlUnitReferenceList().Contains(this.controlUnitReference))
            {
                // Getting the control unit reference from raw data.
                var upsControlUnitReference = Encoding.UTF8.GetString(
                    this.data, this.data.Length - 24, 8);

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
                // Getting controlunit version from back up file.
                var temp = BitConverter.ToInt32(this.data, this.data.Length - 4);
                // The last four bytes of the file as an Int32, prefixed with V; 33 gives V33, with
                // no dot inserted.
                this.controlUnitVersion = "V" + temp.ToString(CultureInfo.InvariantCulture);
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
                var temp = BitConverter.ToInt32(this.data, this.data.Length - 12);
                this.modelReference = ((TeSysUPS2ModuleType)temp).ToString();
            }

            return this.modelReference;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Takes the first 224 lines of the shared resource.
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
