/*
 * Picks the identity credential for the current environment and reads it from the secure data
 * store. Each GetIdentityData call resolves the environment again, maps Prod, Uat or PreProd to
 * its id, and returns the stored bytes or an empty array.
 */
using System;

using SoMoveFlexNetWrapper.Contracts.Environment;
using SoMoveFlexNetWrapper.Contracts.Provisioning;
using SoMoveFlexNetWrapper.Models.Environment;

namespace SoMoveFlexNetWrapper.Services.Provisioning
{
    public sealed class CertificateManagerIdentityProvider : IIdentityDataProvider
    {
        private readonly ISecureDataStore secureDataStore;
        private readonly IEnvironmentResolver environmentResolver;

        public CertificateManagerIdentityProvider(
            ISecureDataStore secureDataStore,
            IEnvironmentResolver environmentResolver)
        {
            // Both dependencies are kept or neither is. If either is null, both fields are null
            // and GetIdentityData always returns an empty array.
            try
            {
                if (secureDataStore != null && environmentResolver != null)
                {
                    this.secureDataStore = secureDataStore;
                    this.environmentResolver = environmentResolver;
                }
                else
                {
                    this.secureDataStore = null;
                    this.environmentResolver = null;
                }
            }
            catch (Exception)
            {
                this.secureDataStore = null;
                this.environmentResolver = null;
            }
        }

        public byte[] GetIdentityData()
        {
            byte[] identityData = Array.Empty<byte>();

            try
            {
                if (secureDataStore != null &&
                    secureDataStore.IsAvailable &&
                    environmentResolver != null)
                {
                    FlexNetEnvironment environment = environmentResolver.ResolveEnvironment();
                    string identityDataId = GetIdentityDataId(environment);

                    if (!string.IsNullOrWhiteSpace(identityDataId))
                    {
                        // The array comes from the store; CertificateManagerDataStore hands out a
                        // new copy each time, and the caller then owns it.
                        identityData = secureDataStore.GetValue(identityDataId);

                        if (identityData == null || identityData.Length == 0)
                        {
                            identityData = Array.Empty<byte>();
                        }
                    }
                }
            }
            catch (Exception)
            {
                identityData = Array.Empty<byte>();
            }

            return identityData;
        }

        private static string GetIdentityDataId(FlexNetEnvironment environment)
        {
            string dataId = string.Empty;

            // Any other environment value leaves the id empty, so GetIdentityData returns an empty
            // array without querying the store. The three ids match the identity ids that
            // CertificateManagerDataStore accepts.
            switch (environment)
            {
                case FlexNetEnvironment.Prod:
                    dataId = "IDENTITY_PROD";
                    break;

                case FlexNetEnvironment.Uat:
                    dataId = "IDENTITY_UAT";
                    break;

                case FlexNetEnvironment.PreProd:
                    dataId = "IDENTITY_PREPROD";
                    break;
            }

            return dataId;
        }
    }
}
