using System;
using System.Collections.Generic;
using System.IO;
using SoMoveFlexNetWrapper.Models.Capability;
using SoMoveFlexNetWrapper.Models.Common;
using SoMoveFlexNetWrapper.Models.Environment;
using SoMoveFlexNetWrapper.Models.Packaging;
using SoMoveFlexNetWrapper.Services.Environment;
using SoMoveFlexNetWrapper.Services.Packaging;
using SoMoveFlexNetWrapper.Services.Provisioning;
using SoMoveFlexNetWrapper.Services.Security;

namespace Examples
{
    /// <summary>
    /// 008 (SoMoveFlexNetWrapper): does the host's part. It builds the wrapper options from the
    /// credential store in a folder, validates a package, builds its CONFIG credential, repackages
    /// it and requests the licence capability for the device from the licence server.
    /// </summary>
    internal static class LicensingWrapperExamples
    {
        /// <summary>The protected credential store the example opens in the store folder.</summary>
        public const string StoreFileName = "flexnet_credentials.bcert";

        /// <summary>
        /// license-package &lt;package.zip&gt; &lt;device-id&gt; &lt;activation-id&gt; &lt;store-dir&gt; [signer.cer]:
        /// the signer certificate, when given, is looked up by its file name the way
        /// EmbeddedCertificateProvider looks (Resources/ beside the exe, or beside the exe).
        /// </summary>
        public static int LicensePackage(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: license-package <package.zip> <device-id> <activation-id> <store-dir> [signer.cer]");
                return 2;
            }

            // Not the machine-wide folder TrustedStoragePathBuilder.BuildPath would make.
            string trustedStoragePath = Path.Combine(Path.GetTempPath(), "flexnet_trusted_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(trustedStoragePath);

            try
            {
                using (var store = new CertificateManagerDataStore("SoMoveFlexNetWrapper", args[3], StoreFileName))
                {
                    var resolver = new EnvironmentVariableResolver();
                    FlexNetEnvironment environment = resolver.ResolveEnvironment();
                    Console.WriteLine("environment: " + environment + ", credential store available: " + store.IsAvailable);

                    CmsPackageSignatureValidator cmsValidator = null;
                    if (args.Length > 4)
                    {
                        var certificates = new Dictionary<FlexNetEnvironment, string> { { environment, args[4] } };
                        cmsValidator = new CmsPackageSignatureValidator(new EmbeddedCertificateProvider(certificates, environment));
                    }

                    var options = new FlexNetWrapperOptions
                    {
                        IdentityDataProvider = SecureProviderFactory.CreateIdentityProvider(environment, store, resolver),
                        PrivateKeyProvider = SecureProviderFactory.CreateKeyProvider(store),
                        EndpointProvider = new StaticEnvironmentEndpointProvider(EnvironmentDefaults.ZallanexDeviceServicesEndpoints),
                        EnvironmentResolver = resolver,
                        TrustedStoragePath = trustedStoragePath,
                        PackageValidator = new PackageValidationService(cmsValidator)
                    };
                    var wrapper = new global::SoMoveFlexNetWrapper.Services.Capability.SoMoveFlexNetWrapper(options);
                    var progress = new ConsoleProgress();

                    ValidationResult validation = wrapper.ValidatePackageAsync(new PackageValidationRequest { ZipFilePath = args[0] }).Result;
                    Console.WriteLine("package valid: " + validation.IsValid);
                    Print("shape", validation.Details, "PackageShape");
                    Print("signature", validation.Details, "SignatureStatus");
                    validation.ErrorMessages.ForEach(m => Console.WriteLine("  error: " + m));

                    ConfigPayload payload = wrapper.BuildConfigPayloadAsync(new ConfigPayloadRequest { DeviceId = args[1] }).Result;
                    Console.WriteLine("CONFIG hash: " + payload.ConfigContent + " (" + (payload.HashedCredentialBytes?.Length ?? 0) + " bytes at " + payload.TargetConfigPath + ")");
                    payload.DiagnosticMessages.ForEach(m => Console.WriteLine("  note: " + m));

                    if (validation.ValidatedArtifact != null)
                    {
                        var repackageRequest = new RepackageRequest { ValidatedPackage = validation.ValidatedArtifact, ConfigPayload = payload };
                        ResourcePackageResult package = wrapper.ApplyConfigAndRepackageAsync(repackageRequest, progress).Result;
                        Console.WriteLine("repackaged: " + (package.PackageBytes?.Length ?? 0) + " bytes, " + package.ResponseType);
                        foreach (string message in package.StatusMessages)
                        {
                            Console.WriteLine("  " + message);
                        }

                        // The wrapper removes the snapshot only after a successful repackage.
                        File.Delete(validation.ValidatedArtifact.SnapshotZipFilePath);
                    }

                    var capabilityRequest = new CapabilityRequestDetails { DeviceId = args[1], LicenseActivationId = args[2], Environment = environment };
                    CapabilityRequestResult capability = wrapper.RequestCapabilityAsync(capabilityRequest, progress).Result;
                    Console.WriteLine("capability: " + capability.Outcome + " (successful: " + capability.IsSuccessful + ") " + capability.ErrorMessage);
                    capability.StatusMessages.ForEach(m => Console.WriteLine("  " + m));

                    return validation.IsValid ? 0 : 1;
                }
            }
            finally
            {
                Directory.Delete(trustedStoragePath, true);
            }
        }

        private static void Print(string label, Dictionary<string, string> details, string key)
        {
            string value;
            Console.WriteLine("  " + label + ": " + (details.TryGetValue(key, out value) ? value : "-"));
        }

        /// <summary>Prints each progress step as it is reported, on the reporting thread.</summary>
        private sealed class ConsoleProgress : IProgress<WrapperProgressUpdate>
        {
            public void Report(WrapperProgressUpdate value)
            {
                Console.WriteLine("  progress " + value.Message);
            }
        }
    }
}
