/*
 * Reader for files whose version header is neither 210 nor 250. It reads 196 consecutive 32-bit
 * values after the 4-byte header, pairs them with addresses from an embedded resource, and
 * replaces unsupported topology values with fixed defaults or text taken from near the end of the
 * file. The raw bytes used for those fallbacks are saved by IsValidFile, so IsValidFile must run
 * before ReadTopology.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class TeSysUPS2RegisterManagerV0 : TeSysUPS2RegisterManager
    {
        #region Private Variables

        private const string EMBEDDED_RESOURCE_NAME = "TeSysUPS2Decoder.TeSysUPS2RegisterSet.dat";
        /// <summary>
        /// 196 values of 4 bytes after the 4-byte header occupy bytes 4 to 787, inside the 807-byte
        /// minimum.
        /// </summary>
        private const int NUMBER_OF_REGISTER = 196;

        private byte[] data;
        #endregion

        #region Public Methods
        public override bool IsValidFile(byte[] data)
        {
            this.data = data;

            // Only the length is checked; the content itself is not examined.
            var isValidLength = data.Length >= 807;

            return isValidLength;
        }

        public override void ReadRegisterlist(byte[] data)
        {
            // Offset 4 skips the version header. The offset grows by 4 per entry whatever the
            // address is, so the line order of the resource decides which file slot maps to which
            // register address.
            var address = 4;
            foreach(var registerAddress in GetTeSysUPS2RegAddressList())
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
                // An unsupported base, LUS12 for example, becomes Protector; it is stored as
                // Protector and returned as PROTECTOR.
                baseReference = TeSysUPS2BaseType.Protector.ToString();
            }

            base.baseReference = baseReference;

            return baseReference.ToUpper(CultureInfo.InvariantCulture);
        }

        protected override string ReadControlUnitReference()
        {
            controlUnitReference = base.ReadControlUnitReference();
            // The fallback reads 8 bytes as UTF-8, starting 12 bytes before the end; for an
            // 807-byte file that is bytes 795 to 802.
            if (!GetSupportedControlUnitReferenceList().Contains(controlUnitReference))
            {
                // Getting the control unit reference from raw data.
                var upsControlUnitReference = Encoding.UTF8.GetString(
                    data, data.Length - 12, 8);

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
            modelReference = (base.ReadModelReference());
            if (!GetSupportedModelReferenceList().Contains(modelReference))
            {
                // Unsupported names are replaced by the enum name empty, which matches the
                // calculator's placeholder.
                modelReference = TeSysUPS2ModuleType.empty.ToString();
            }

            return modelReference;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Reads the first 196 lines of the embedded resource, one decimal address per line. V210
        /// and V250 read the same resource but take more lines. A missing resource or a line that
        /// is not a number throws, and the validator's catch-all then rejects the file.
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
