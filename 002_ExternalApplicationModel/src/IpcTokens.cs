/*
 * Keeps one constant token string; being const, its value is compiled into every assembly that
 * references it.
 */
namespace ExternalApplicationModel
{
    public static class IpcTokens
    {
        public const string OfflineLicenseManagementToken = @"SoMove.LicenseManagement.LMOfflineMode";
    }
}
