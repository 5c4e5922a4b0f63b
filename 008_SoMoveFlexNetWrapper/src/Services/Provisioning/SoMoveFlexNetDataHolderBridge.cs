/*
 * Uses reflection to reach a helper assembly, SoMoveFlexNetDataHolder.dll, in the application base
 * directory. It loads the file, creates a FlexNetDataHolder and calls its public
 * WriteIdentityToFile or WriteTextResourceToFile method by name. Every public call creates a new
 * instance, and the data is written to a newly named file in the temp folder, whose path is
 * returned. Failures of any kind, from a missing file to an exception inside the invoked method,
 * come back as false or an empty string instead of an exception.
 */
using System;
using System.IO;
using System.Reflection;

namespace SoMoveFlexNetWrapper.Services.Provisioning
{
    internal static class SoMoveFlexNetDataHolderBridge
    {
        private const string DataHolderAssemblyFileName =
            "SoMoveFlexNetDataHolder.dll";

        private const string DataHolderTypeName =
            "SoMoveFlexNetDataHolder.FlexNetDataHolder";

        /// <summary>
        /// True only when the assembly file exists, the type is found and an instance can be
        /// created; each call repeats all of that work.
        /// </summary>
        public static bool IsAvailable()
        {
            bool available = false;

            try
            {
                object holderInstance;

                using (CreateSecretHolderInstance(out holderInstance))
                {
                    available = holderInstance != null;
                }
            }
            catch (Exception)
            {
                available = false;
            }

            return available;
        }

        public static string WriteIdentityToTempFile(string environment)
        {
            string tempFilePath = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(environment))
                {
                    // The name uses a new GUID in N format, 32 hex digits with no hyphens, so it
                    // reads identity_ followed by those digits and .tmp. The invoked method
                    // creates the file; this method does not.
                    string candidateTempFilePath =
                        Path.Combine(
                            Path.GetTempPath(),
                            string.Format(
                                "identity_{0:N}.tmp",
                                Guid.NewGuid()));

                    object holderInstance;

                    using (CreateSecretHolderInstance(out holderInstance))
                    {
                        if (holderInstance != null)
                        {
                            bool writeSucceeded =
                                InvokeRequiredMethod(
                                    holderInstance,
                                    "WriteIdentityToFile",
                                    environment,
                                    candidateTempFilePath);

                            // Success means the method was found and returned without throwing;
                            // the file's existence is not checked. Nothing here deletes the file,
                            // so removing it falls to the caller.
                            if (writeSucceeded)
                            {
                                tempFilePath = candidateTempFilePath;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                tempFilePath = string.Empty;
            }

            return tempFilePath;
        }

        /// <summary>
        /// Follows the same steps as WriteIdentityToTempFile, with a resource_ prefix and the
        /// resource key passed as the method's first argument.
        /// </summary>
        public static string WriteTextResourceToTempFile(string resourceKey)
        {
            string tempFilePath = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(resourceKey))
                {
                    string candidateTempFilePath =
                        Path.Combine(
                            Path.GetTempPath(),
                            string.Format(
                                "resource_{0:N}.tmp",
                                Guid.NewGuid()));

                    object holderInstance;

                    using (CreateSecretHolderInstance(out holderInstance))
                    {
                        if (holderInstance != null)
                        {
                            bool writeSucceeded =
                                InvokeRequiredMethod(
                                    holderInstance,
                                    "WriteTextResourceToFile",
                                    resourceKey,
                                    candidateTempFilePath);

                            if (writeSucceeded)
                            {
                                tempFilePath = candidateTempFilePath;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                tempFilePath = string.Empty;
            }

            return tempFilePath;
        }

        /// <summary>
        /// Always returns a disposable: a HolderLifetime with no instance when the assembly or type
        /// is missing, so callers' using blocks need no null check. Load and activation errors are
        /// not caught here and reach the callers' catch blocks.
        /// </summary>
        private static IDisposable CreateSecretHolderInstance(out object holderInstance)
        {
            holderInstance = null;
            IDisposable disposableHolder = new HolderLifetime(null);

            string dataHolderPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                DataHolderAssemblyFileName);

            if (File.Exists(dataHolderPath))
            {
                Assembly dataHolderAssembly = Assembly.LoadFrom(dataHolderPath);

                // Passing false makes GetType return null for an unknown type instead of throwing.
                Type dataHolderType = dataHolderAssembly.GetType(
                    DataHolderTypeName,
                    false);

                if (dataHolderType != null)
                {
                    holderInstance = Activator.CreateInstance(dataHolderType);

                    if (holderInstance != null)
                    {
                        disposableHolder = new HolderLifetime(holderInstance);
                    }
                }
            }

            return disposableHolder;
        }

        /// <summary>
        /// Finds a public instance method by name only, so an overloaded name makes GetMethod
        /// throw. The invoked method's return value is ignored. Argument mismatches and exceptions
        /// raised inside the method propagate to the caller.
        /// </summary>
        private static bool InvokeRequiredMethod(
            object holderInstance,
            string methodName,
            params object[] parameters)
        {
            bool invoked = false;

            MethodInfo method = holderInstance.GetType().GetMethod(
                methodName,
                BindingFlags.Public | BindingFlags.Instance);

            if (method != null)
            {
                method.Invoke(holderInstance, parameters);
                invoked = true;
            }

            return invoked;
        }

        /// <summary>
        /// Dispose only drops the reference to the instance; it calls nothing on it.
        /// </summary>
        private sealed class HolderLifetime : IDisposable
        {
            private object _instance;

            public HolderLifetime(object instance)
            {
                _instance = instance;
            }

            public void Dispose()
            {
                _instance = null;
            }
        }
    }
}
