using System;
using System.IO;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Environment
{
    /// <summary>
    /// Builds environment-specific trusted storage paths for FlexNet deployments.
    /// </summary>
    public static class TrustedStoragePathBuilder
    {
        // Base trusted storage directory (Windows target)
        private static readonly string BaseDirectory = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            "Zallanex Electric",
            "SoMove",
            "LicenseManagement",
            "Licensing");

        /// <summary>
        /// Builds and ensures the trusted storage path for the given environment.
        /// Returns the environment path; falls back to base path on failure.
        /// </summary>
        public static string BuildPath(FlexNetEnvironment environment)
        {
            // Preset to the base path so any failure below still returns a usable root.
            string result = BaseDirectory;

            try
            {
                var envFolder = GetEnvironmentFolderName(environment);
                var environmentPath = Path.Combine(BaseDirectory, envFolder);

                // Creation failures are swallowed inside, so the environment path is returned even
                // when the folder could not be created; ValidatePath checks existence and write
                // access.
                EnsureDirectoryExists(environmentPath);
                result = environmentPath;
            }
            catch (Exception)
            {
                // Swallow all exceptions; return the base path
                result = BaseDirectory;
            }

            return result;
        }

        /// <summary>
        /// Gets the base trusted storage directory path.
        /// </summary>
        public static string GetBaseDirectory()
        {
            string result = string.Empty;

            try
            {
                result = BaseDirectory;
            }
            catch (Exception)
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Validates if a path is valid and accessible.
        /// </summary>
        public static bool ValidatePath(string path)
        {
            var isValid = false;

            try
            {
                // Null, empty or whitespace paths and missing directories give false without
                // touching the disk.
                if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
                {
                    isValid = HasWritePermission(path);
                }
            }
            catch (Exception)
            {
                isValid = false;
            }

            return isValid;
        }

        #region Helper Methods

        /// <summary>
        /// Maps FlexNet environment to folder name.
        /// Uses lowercase folder names:
        /// - UAT       -> "uat"
        /// - PreProd   -> "preprod"
        /// - Prod (and anything else) -> "prod"
        /// </summary>
        private static string GetEnvironmentFolderName(FlexNetEnvironment environment)
        {
            // Any value other than UAT or PreProd, including an out-of-range enum cast, lands in
            // "prod". Renaming a folder changes where that environment's licence data is looked
            // for.
            var folderName = "prod";

            if (environment == FlexNetEnvironment.Uat)
            {
                folderName = "uat";
            }
            else if (environment == FlexNetEnvironment.PreProd)
            {
                folderName = "preprod";
            }
            else
            {
                folderName = "prod";
            }

            return folderName;
        }

        /// <summary>
        /// Ensures the directory exists, creates it if it doesn't.
        /// </summary>
        private static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (UnauthorizedAccessException)
                {
                    // Swallow
                }
                catch (IOException)
                {
                    // Swallow
                }
                catch (Exception)
                {
                    // Swallow
                }
            }
        }

        /// <summary>
        /// Checks if the current process has write permission to the specified path.
        /// Does not throw; returns false on access issues.
        /// </summary>
        private static bool HasWritePermission(string path)
        {
            var hasPermission = false;

            try
            {
                // A file of this name already in the folder is overwritten and then deleted.
                var testFile = Path.Combine(path, ".flexnet_write_test");
                File.WriteAllText(testFile, "test");
                // A failed delete also yields false, so both writing and deleting must succeed.
                File.Delete(testFile);
                hasPermission = true;
            }
            catch (Exception)
            {
                hasPermission = false;
            }

            return hasPermission;
        }

        #endregion
    }
}
