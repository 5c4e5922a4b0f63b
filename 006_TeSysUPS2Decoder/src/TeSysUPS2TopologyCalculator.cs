/*
 * Turns register values into topology strings. Each method looks up fixed register addresses in
 * the list, then either maps numbers to fixed references or unpacks two characters per register,
 * high byte first, into text. Missing registers read as 0, so every method returns a value even
 * for an empty list. The register managers then compare these strings with their supported lists.
 */
namespace TeSysUPS2Decoder
{
    using System.Collections.Generic;

    static class TeSysUPS2TopologyCalculator
    {
        /// <summary>
        /// These are register addresses matched against TeSysUPS2RegisterInfo.Address, not byte
        /// offsets in the file.
        /// </summary>
        private const int UPSTOPO_BASEID = 80;
        private const int UPSTOPO_MODELID = 81;
        private const int UPSSYSID1 = 75;
        private const int UPSSYSVER = 76;
        private const int UPSUNITID1 = 50;
        private const int UPSUNITVER1 = 62;

        private const string BASE_LUS12 = "LUS12";
        private const string BASE_LUS32 = "LUS32";
        private const string BASE_LUB12 = "LUB12";
        private const string BASE_LUB32 = "LUB32";

        private const string CONTROLLER_LUCA = "LUCA";
        private const string CONTROLLER_LUCB = "LUCB";

        private const string CONTROLUNIT_VERSION_3_3 = "V3.3";
        private const string CONTROLUNIT_VERSION_3_2 = "V3.2";
        private const string CONTROLUNIT_VERSION_1_X = "V1.x";

        private const string INVARIANT_EMPTY_ITEM = "empty";

        public static string GetBaseReference(List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList)
        {
            var baseReference = string.Empty;
            var upsBaseID = ReadRegisterValue(teSysUPS2RegisterInfoList, UPSTOPO_BASEID);
            var upsModelID = ReadRegisterValue(teSysUPS2RegisterInfoList, UPSTOPO_MODELID);

            // The four checks are mutually exclusive: base 8 with model 320 gives LUB32, and any
            // pair not listed leaves an empty string.
            if (upsBaseID == 4 && upsModelID == 120)
            {
                baseReference = BASE_LUS12;
            }

            if (upsBaseID == 4 && upsModelID == 320)
            {
                baseReference = BASE_LUS32;
            }

            if (upsBaseID == 8 && upsModelID == 120)
            {
                baseReference = BASE_LUB12;
            }

            if (upsBaseID == 8 && upsModelID == 320)
            {
                baseReference = BASE_LUB32;
            }

            return baseReference;
        }

        public static string GetControlUnitReference(List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList)
        {
            var controllerReference = string.Empty;

            var upsSystemId1 = ReadRegisterValue(teSysUPS2RegisterInfoList, UPSSYSID1);

            // 2 gives LUCA and 4 gives LUCB, 16 assembles text from registers 64 to 69, and any
            // other value ends as the placeholder empty.
            if (upsSystemId1 == 2)
            {
                controllerReference = CONTROLLER_LUCA;
            }
            else if (upsSystemId1 == 4)
            {
                controllerReference = CONTROLLER_LUCB;
            }
            else if (upsSystemId1 == 16)
            {
                var upsSystemId2 = 64;

                while (upsSystemId2 <= 69)
                {
                    var upsTemp = ReadRegisterValue(teSysUPS2RegisterInfoList, upsSystemId2);

                    var mostSignificantByte = GetMostSignificantByte((uint)upsTemp);
                    var leastSignificantByte = GetLeastSignificantByte((uint)upsTemp);

                    // Each register yields two characters, so six registers give up to 12; a value
                    // of 0x4C55 adds LU.
                    controllerReference += (char.ConvertFromUtf32(mostSignificantByte) +
                        char.ConvertFromUtf32(leastSignificantByte));

                    upsSystemId2++;
                }

                if (controllerReference.Contains("\0"))
                {
                    // Cut at the first NUL, so LUCM12BL followed by NUL padding gives LUCM12BL; a
                    // leading NUL leaves an empty string that becomes the placeholder below.
                    controllerReference = controllerReference.Substring(0, controllerReference.IndexOf("\0"));
                }
            }

            if (string.IsNullOrEmpty(controllerReference))
            {
                controllerReference = INVARIANT_EMPTY_ITEM;
            }

            return controllerReference;
        }

        public static string GetControlUnitVersion(List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList)
        {
            var controllerVersion = string.Empty;
            var upsSystemVersion = ReadRegisterValue(teSysUPS2RegisterInfoList, UPSSYSVER);

            // 33000 or more gives V3.3, 30000 to 32999 gives V3.2, and anything lower, including 0
            // for a missing register, gives V1.x.
            if (upsSystemVersion >= 33000)
            {
                controllerVersion = CONTROLUNIT_VERSION_3_3;
            }
            else if (upsSystemVersion >= 30000 && upsSystemVersion < 33000)
            {
                controllerVersion = CONTROLUNIT_VERSION_3_2;
            }
            else
            {
                controllerVersion = CONTROLUNIT_VERSION_1_X;
            }
            return controllerVersion;
        }

        public static string GetModelReference(List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList)
        {
            var moduleReference = string.Empty;
            var upsUnitId1 = UPSUNITID1;

            // Registers 50 to 55 give up to 12 characters, two per register, high byte first.
            while (upsUnitId1 <= 55)
            {
                var upsTemp = ReadRegisterValue(teSysUPS2RegisterInfoList, upsUnitId1);
                var mostSignificantByte = GetMostSignificantByte((uint)upsTemp);
                var leastSignificantByte = GetLeastSignificantByte((uint)upsTemp);
                moduleReference += char.ConvertFromUtf32(mostSignificantByte) + char.ConvertFromUtf32(leastSignificantByte);
                upsUnitId1++;
            }

            // Whitespace is trimmed first, then NULs at either end, so LULC031 followed by NUL
            // padding gives LULC031.
            moduleReference = moduleReference.Trim();
            moduleReference = moduleReference.Trim('\0');

            if(string.IsNullOrEmpty(moduleReference))
            {
                moduleReference = INVARIANT_EMPTY_ITEM;
            }

            return moduleReference;
        }

        public static string GetModelVersion(List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList)
        {
            var moduleVersion = string.Empty;
            var upsUnitVersion = ReadRegisterValue(teSysUPS2RegisterInfoList, UPSUNITVER1).ToString(System.Globalization.CultureInfo.InvariantCulture);

            // The first two digits of the decimal text become major and minor: 32 gives V3.2 and
            // 123 gives V1.2. A single digit, including 0 for a missing register, gives an empty
            // string.
            if (upsUnitVersion.Length >= 2)
            {
                var upsUnitVersion_H = upsUnitVersion.Substring(0, 1);
                var upsUnitVersion_L = upsUnitVersion.Substring(1, 1);
                moduleVersion = "V" + upsUnitVersion_H + "." + upsUnitVersion_L;
            }

            return moduleVersion;
        }

        /// <summary>
        /// A linear search that returns the first matching entry; an absent address returns 0, the
        /// same as a stored zero.
        /// </summary>
        private static int ReadRegisterValue(List<TeSysUPS2RegisterInfo> teSysUPS2RegisterInfoList, int registerAddress)
        {
            foreach (var registerInfo in teSysUPS2RegisterInfoList)
            {
                if (registerInfo.Address == registerAddress)
                {
                    return registerInfo.Value;
                }
            }
            return 0;
        }

        private static byte GetMostSignificantByte(uint code)
        {
            // Bits 8 to 15, so 0x12344C55 gives 0x4C; the upper 16 bits are ignored.
            return (byte)((byte)(code >> 8) & 255);
        }

        private static byte GetLeastSignificantByte(uint code)
        {
            // Bits 0 to 7, so 0x4C55 gives 0x55.
            return (byte)(code & 255);
        }
    }
}
