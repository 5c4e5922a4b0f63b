using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Contracts.Provisioning;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Provisioning
{
    internal sealed class SoMoveDataHolderIdentityProvider : IIdentityDataProvider
    {
        private readonly IEnvironmentResolver _environmentResolver;

        public SoMoveDataHolderIdentityProvider(IEnvironmentResolver environmentResolver)
        {
            _environmentResolver = environmentResolver ?? throw new ArgumentNullException(nameof(environmentResolver));
        }

        /// <summary>
        /// The identity is staged through a temporary file that is deleted in finally, also when
        /// reading fails. A failed delete is ignored.
        /// </summary>
        public byte[] GetIdentityData()
        {
            string tempFile = null;

            try
            {
                string environmentName = GetEnvironmentName(_environmentResolver.ResolveEnvironment());
                tempFile = SoMoveFlexNetDataHolderBridge.WriteIdentityToTempFile(environmentName);

                byte[] content = File.ReadAllBytes(tempFile);
                // An empty payload throws instead of returning an empty array.
                if (content.Length == 0)
                {
                    throw new InvalidOperationException($"SecretHolder returned empty identity payload for environment '{environmentName}'.");
                }

                return content;
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(tempFile) && File.Exists(tempFile))
                {
                    try { File.Delete(tempFile); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Environment values outside the three cases yield an empty name, which is passed to the
        /// bridge unchanged.
        /// </summary>
        private static string GetEnvironmentName(FlexNetEnvironment environment)
        {
            string name = string.Empty;
            switch (environment)
            {
                case FlexNetEnvironment.Prod:
                    name = "Prod";
                    break;
                case FlexNetEnvironment.PreProd:
                    name = "PreProd";
                    break;
                case FlexNetEnvironment.Uat:
                    name = "Uat";
                    break;
            }

            return name;
        }
    }

    internal sealed class SoMoveDataHolderPrivateKeyProvider : IPrivateKeyProvider
    {
        public string ProviderName => "SoMoveFlexNetDataHolder/Temporary";

        public Task<bool> IsAvailableAsync()
        {
            return Task.FromResult(SoMoveFlexNetDataHolderBridge.IsAvailable());
        }

        /// <summary>
        /// Runs synchronously despite the Task signature. Each call returns a new array, so
        /// MacIdHasher zeroing it afterwards does not affect later calls.
        /// </summary>
        public Task<byte[]> GetKeyBytesAsync()
        {
            string tempFile = null;

            try
            {
                tempFile = SoMoveFlexNetDataHolderBridge.WriteTextResourceToTempFile("HashingPrivateKey");
                // Trimming keeps a trailing newline in the resource out of the key bytes;
                // otherwise it would change every hash.
                string privateKey = File.ReadAllText(tempFile, Encoding.UTF8).Trim();

                if (string.IsNullOrWhiteSpace(privateKey))
                {
                    throw new InvalidOperationException("SecretHolder returned empty HashingPrivateKey value.");
                }

                return Task.FromResult(Encoding.UTF8.GetBytes(privateKey));
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(tempFile) && File.Exists(tempFile))
                {
                    try { File.Delete(tempFile); }
                    catch { }
                }
            }
        }
    }
}
