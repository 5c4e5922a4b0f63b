// Stand-in for the maker's licence engine library (LMBrickDotNetWrapper), which wraps a native
// Windows licence engine and its licence server. It always refuses: jobs can be created and
// freed, but every checkout, feature query, trial activation and licence-manager call returns a
// non-zero error code, and no licence is ever reported. It is built as its own assembly file,
// since 003 hashes that file.
using System;

namespace LMBrickDotNetWrapper
{
    public delegate void LMLicenseServerExitCallHandler(string feature);

    public struct CallbackHandlerStruct
    {
        public LMLicenseServerExitCallHandler LMLicenseServerExitCallHandlerPointer;
    }

    public struct FeatureInfo
    {
        public string FeatureName;
        public string FeatureVersion;
        public string ProductName;
        public string ProductVersion;
        public bool IsDetachedLicense;
        public bool IsExpiringLicense;
        public bool IsFloatingLicense;
        public bool IsFreeLicense;
        public bool IsTrialLicense;
        public string ExpirationDate;
        public string IssueDate;
        public string StartDate;
        public uint ExpirationInDays;
    }

    public class CommonLoadBrick : IDisposable
    {
        public CommonLoadBrick(string productName, string productVersion, bool shared)
        {
        }

        public bool IsInitialized => true;

        public void Dispose()
        {
        }
    }

    public class LMBrickWrapper : IDisposable
    {
        /// <summary>The refusal every licence call answers with: no licence server.</summary>
        public const uint NoLicenseServer = 0x80000001;

        private uint nextJob = 1;

        public LMBrickWrapper(string productName, string productVersion, uint languageCode)
        {
        }

        public uint LMInitJob(out uint job, ref CallbackHandlerStruct handlers)
        {
            job = nextJob++;
            return 0;
        }

        public uint LMFreeJob(uint job) => 0;

        public uint LMCheckoutFeature(uint job, string feature, string version) => NoLicenseServer;

        public uint LMGetFeatureInfo(uint job, string feature, ref FeatureInfo info) => NoLicenseServer;

        public uint LMGetFeatureList(uint job, ref FeatureInfo[] list, ref uint count)
        {
            count = 0;
            return NoLicenseServer;
        }

        public uint LMCheckinFeature(uint job, string feature) => NoLicenseServer;

        public uint LMActivateTrialLicense(uint job) => NoLicenseServer;

        public uint LMGetReminderInfo(uint job, ref uint leftDays)
        {
            leftDays = 0;
            return NoLicenseServer;
        }

        public uint LMLaunchLicenseManager(uint job, string command) => NoLicenseServer;

        public uint LMGetErrorMessage(uint error, out string caption, out string message)
        {
            caption = "Licence refused";
            message = string.Format("The licence was refused (error code 0x{0:X8}): no licence server is available.", error);
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
