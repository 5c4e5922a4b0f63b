using System;
using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Contracts.Provisioning;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Provisioning
{
    public static class SecureProviderFactory
    {
        /// <summary>
        /// Returns null rather than throwing when the store is null or unavailable, or when
        /// construction fails. ConfigPayloadBuilder treats a null provider as credential generation
        /// being unavailable.
        /// </summary>
        public static IPrivateKeyProvider CreateKeyProvider(ISecureDataStore secureDataStore)
        {
            IPrivateKeyProvider keyProvider = null;

            try
            {
                if (secureDataStore != null && secureDataStore.IsAvailable)
                {
                    keyProvider = new CertificateManagerPrivateKeyProvider(secureDataStore);
                }
            }
            catch (Exception)
            {
                keyProvider = null;
            }

            return keyProvider;
        }

        /// <summary>
        /// When a resolver is passed, the environment argument is ignored. Otherwise a fixed
        /// resolver for that environment is used.
        /// </summary>
        public static IIdentityDataProvider CreateIdentityProvider(FlexNetEnvironment environment, ISecureDataStore secureDataStore, IEnvironmentResolver environmentResolver = null)
        {
            IIdentityDataProvider identityDataProvider = null;

            try
            {
                IEnvironmentResolver resolver = environmentResolver ?? new StaticEnvironmentResolver(environment);
                if (secureDataStore != null && secureDataStore.IsAvailable && resolver != null)
                {
                    identityDataProvider = new CertificateManagerIdentityProvider(secureDataStore, resolver);
                }
            }
            catch (Exception)
            {
                identityDataProvider = null;
            }

            return identityDataProvider;
        }
    }

    /// <summary>
    /// Always resolves to the environment given at construction.
    /// </summary>
    internal sealed class StaticEnvironmentResolver : IEnvironmentResolver
    {
        private readonly FlexNetEnvironment _environment;

        public StaticEnvironmentResolver(FlexNetEnvironment environment)
        {
            _environment = environment;
        }

        public FlexNetEnvironment ResolveEnvironment()
        {
            return _environment;
        }

        public string GetResolutionDetails()
        {
            return $"Static: {_environment}";
        }
    }
}
