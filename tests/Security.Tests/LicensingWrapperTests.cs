/*
 * Drives the licensing wrapper with packages, CMS signatures and an XML credential store built at
 * run time in a per-test temp folder, with a signer PFX and a second certificate read from the
 * Data folder in the build output. Package tests run in a fixed sequence: validation, which leaves
 * a snapshot zip, then the CONFIG credential payload, then repackaging, which takes the validated
 * artifact and consumes its snapshot. Capability tests check validation, cancellation and progress
 * against a licence server that returns an empty response. Certificate files written beside the
 * assembly for the trust provider are tracked and deleted in Dispose along with the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FlxDotNetClient;
using RENLAVO.CertificateManager.PersistenceManagement;
using SoMoveFlexNetWrapper.Models.Capability;
using SoMoveFlexNetWrapper.Models.Common;
using SoMoveFlexNetWrapper.Models.Environment;
using SoMoveFlexNetWrapper.Models.Packaging;
using SoMoveFlexNetWrapper.Models.Security;
using SoMoveFlexNetWrapper.Services.Capability;
using SoMoveFlexNetWrapper.Services.Environment;
using SoMoveFlexNetWrapper.Services.Packaging;
using SoMoveFlexNetWrapper.Services.Provisioning;
using SoMoveFlexNetWrapper.Services.Security;
using Xunit;
using Wrapper = SoMoveFlexNetWrapper.Services.Capability.SoMoveFlexNetWrapper;

namespace Security.Tests
{
    /// <summary>
    /// 008 (SoMoveFlexNetWrapper): package validation, CMS signature, CONFIG credential,
    /// repackaging and the capability request, which the licence server stand-in refuses.
    /// </summary>
    public sealed class LicensingWrapperTests : IDisposable
    {
        /// <summary>
        /// This is the CONFIG entry inside the inner payload zip. The credential is written here,
        /// and validation reports its path prefixed with the inner zip name and '!'.
        /// </summary>
        private const string ConfigPath = "TERA_Interface/PUBLIC/PROJECTS/TARGET1/DATA/TEXT/CONFIG";
        /// <summary>
        /// The id theory shows that the prefix and hex digits are matched regardless of case, while
        /// a MAC part with only five octets is rejected.
        /// </summary>
        private const string DeviceId = "Tesys_0A:1B:2C:3D:4E:5F";
        /// <summary>
        /// The activation id is accepted in lower case but not with its last group missing.
        /// </summary>
        private const string ActivationId = "ACT-AB12-CD34-EF56-GH78";
        private const string StoreName = "flexnet.bcert";

        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "licensing-wrapper");

        /// <summary>
        /// The folder holds the credential store, generated packages, snapshots' inputs and the
        /// trusted storage subfolder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "flexnet_test_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These files sit beside the assembly, outside dir, so Dispose deletes them one by one.
        /// </summary>
        private readonly List<string> certificateFiles = new List<string>();

        public LicensingWrapperTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Certificate files go first because the recursive folder delete would not reach them.
            certificateFiles.ForEach(File.Delete);
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task ValidatePackage_AcceptsSignedPackageAndSnapshotsIt()
        {
            // The package is signed by the very certificate the validator trusts, so structure,
            // signature and CONFIG checks all have to pass.
            string package = WriteOuterPackage(Payload(), signer: Signer());
            var validator = new PackageValidationService(new CmsPackageSignatureValidator(Trust(Signer())));
            var wrapper = new Wrapper(Options(OpenStore(), validator));

            ValidationResult result = await wrapper.ValidatePackageAsync(new PackageValidationRequest { ZipFilePath = package });

            // The joined ErrorMessages become the failure text, so a failing run shows why it
            // failed.
            Assert.True(result.IsValid, string.Join("; ", result.ErrorMessages));
            Assert.Equal("OuterSignedPackage", result.Details["PackageShape"]);
            Assert.Equal("Valid", result.Details["SignatureStatus"]);
            Assert.Equal("TeSys_Interface.zip!" + ConfigPath, result.Details["ConfigEntryPath"]);
            // Validation copies the package to a snapshot file; no repackaging runs here to
            // consume it, so the test deletes it.
            Assert.True(File.Exists(result.ValidatedArtifact.SnapshotZipFilePath));
            File.Delete(result.ValidatedArtifact.SnapshotZipFilePath);
        }

        [Theory]
        [InlineData("unsigned", "Signed package structure is incomplete")]
        [InlineData("no-config", "CONFIG entry was not found")]
        [InlineData("traversal", "Suspicious path in Payload ZIP: ../escape")]
        [InlineData("entries", "ZIP contains too many entries.")]
        [InlineData("size", "ZIP file exceeds maximum size.")]
        [InlineData("entry-size", "Outer ZIP entry too large")]
        public async Task ValidatePackage_RejectsBadStructureAndLimits(string fault, string expectedError)
        {
            var request = new PackageValidationRequest();
            switch (fault)
            {
                // Only the inner zip is present, with no signed.bin beside it.
                case "unsigned": request.ZipFilePath = WriteZip("p.zip", ("TeSys_Interface.zip", Payload())); break;
                // This zip has no CONFIG entry anywhere.
                case "no-config": request.ZipFilePath = WriteZip("p.zip", ("TERA_Interface/README", new byte[1])); break;
                // A CONFIG entry sits beside a name starting with ../ that points outside any
                // extraction folder.
                case "traversal": request.ZipFilePath = WriteZip("p.zip", (ConfigPath, new byte[1]), ("../escape", new byte[1])); break;
                // The remaining faults take a valid signed package and shrink one limit far below
                // it: one allowed entry while the outer zip has two, a 100-byte file size, or a
                // 100-byte uncompressed entry size.
                default:
                    request.ZipFilePath = WriteOuterPackage(Payload(), Signer());
                    request.MaxZipEntries = fault == "entries" ? 1 : request.MaxZipEntries;
                    request.MaxZipSizeBytes = fault == "size" ? 100 : request.MaxZipSizeBytes;
                    request.MaxEntryUncompressedBytes = fault == "entry-size" ? 100 : request.MaxEntryUncompressedBytes;
                    break;
            }

            // Default options carry no validator or store, and these checks still fail the
            // package.
            ValidationResult result = await new Wrapper(new FlexNetWrapperOptions()).ValidatePackageAsync(request);

            Assert.False(result.IsValid);
            // A failed validation yields no artifact, so nothing from it can be repackaged.
            Assert.Null(result.ValidatedArtifact);
            Assert.Contains(result.ErrorMessages, m => m.Contains(expectedError));
        }

        /// <summary>
        /// The trusted signer passes, and trusting only the other certificate fails. A payload
        /// changed after signing fails verification, and pinning the other certificate's thumbprint
        /// rejects the real signer. With an unknown root allowed, the check fails when that root is
        /// not the trusted certificate and passes when it is.
        /// </summary>
        [Theory]
        [InlineData("signer", false, false, null)]
        [InlineData("other", false, false, "Signer certificate is not among the trusted certificates.")]
        [InlineData("signer", true, false, "CMS signature verification failed")]
        [InlineData("signer", false, true, "Signer certificate thumbprint not in allowed list")]
        [InlineData("other", false, false, "Chain does not terminate at a trusted root", true)]
        [InlineData("signer", false, false, null, true)]
        public void CmsSignature_TrustsOnlyTheConfiguredSigner(string trusted, bool tamper, bool pinOther, string expectedError, bool allowUnknownCa = false)
        {
            X509Certificate2 other = new X509Certificate2(File.ReadAllBytes(Path.Combine(DataDir, "other.cer")));
            byte[] payload = Payload();
            // The signature is taken over the original payload before tamper swaps in one with
            // different CONFIG text, so the detached signature no longer matches.
            byte[] signature = Sign(payload, Signer());
            if (tamper)
            {
                payload = Payload("tampered");
            }
            string package = WriteZip("signed.zip", ("TeSys_Interface.zip", payload), ("signed.bin", signature));
            // StrictProduction pins the allowed signer thumbprints; a null policy leaves the
            // validator to its default.
            CmsChainValidationPolicy policy = pinOther ? CmsChainValidationPolicy.StrictProduction(new[] { other.Thumbprint }) : null;
            if (allowUnknownCa)
            {
                // the chain may end at a root outside the machine store, which must then be a trusted one
                policy = CmsChainValidationPolicy.OfflineDeterministic();
                policy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            }
            var validator = new CmsPackageSignatureValidator(Trust(trusted == "signer" ? Signer() : other), null, policy);

            CmsSignatureValidationResult result = validator.ValidatePackage(package);

            Assert.Equal(expectedError == null, result.IsValid);
            if (expectedError != null)
            {
                Assert.StartsWith(expectedError, result.ErrorMessage);
            }
            else
            {
                // This is the subject of signer.pfx, confirming the result names the certificate
                // that actually signed.
                Assert.Equal("CN=Test Package Signer", result.SignerCertificateSubject);
            }
        }

        [Fact]
        public async Task RequestCapability_IsRefusedByTheLicenceServer()
        {
            var progress = new RecordingProgress();
            var wrapper = new Wrapper(Options(OpenStore(), null));

            CapabilityRequestResult result = await wrapper.RequestCapabilityAsync(
                new CapabilityRequestDetails { DeviceId = DeviceId, LicenseActivationId = ActivationId }, progress);

            Assert.False(result.IsSuccessful);
            Assert.Equal(CapabilityRequestOutcome.Failed, result.Outcome);
            Assert.Equal("The licence server returned an empty capability response.", result.ErrorMessage);
            // Progress reaches 10, 25, 40 and 55 and goes no further once the server's response
            // comes back empty.
            Assert.Equal(new[] { 10, 25, 40, 55 }, progress.Percents);
        }

        [Fact]
        public async Task RequestCapability_ReportsACancelledRequestAsCancelled()
        {
            var wrapper = new Wrapper(Options(OpenStore(), null));

            // A token cancelled before the call makes the request fail with the cancellation text
            // and the Failed outcome.
            CapabilityRequestResult result = await wrapper.RequestCapabilityAsync(
                new CapabilityRequestDetails { DeviceId = DeviceId, LicenseActivationId = ActivationId }, null, new CancellationToken(true));

            Assert.Equal(CapabilityRequestOutcome.Failed, result.Outcome);
            Assert.Equal("Capability request was cancelled.", result.ErrorMessage);
        }

        /// <summary>
        /// Only the first row passes validation and reaches the server, despite mixed case in both
        /// ids. A five-octet MAC, an activation id without its last group, or a quantity of zero
        /// fails before any server call.
        /// </summary>
        [Theory]
        [InlineData("TeSys_0a:1b:2c:3d:4e:5f", "act-ab12-cd34-ef56-gh78", 1, true)]
        [InlineData("Tesys_0A:1B:2C:3D:4E", ActivationId, 1, false)]
        [InlineData(DeviceId, "ACT-AB12-CD34-EF56", 1, false)]
        [InlineData(DeviceId, ActivationId, 0, false)]
        public async Task RequestCapability_ChecksIdsBeforeAskingTheServer(string deviceId, string activationId, int quantity, bool reachesServer)
        {
            var wrapper = new Wrapper(Options(OpenStore(), null));

            CapabilityRequestResult result = await wrapper.RequestCapabilityAsync(
                new CapabilityRequestDetails { DeviceId = deviceId, LicenseActivationId = activationId, Quantity = quantity });

            Assert.Equal(CapabilityRequestOutcome.Failed, result.Outcome);
            // The message tells the two paths apart: the server's empty response, or local
            // validation failing first.
            Assert.Equal(
                reachesServer ? "The licence server returned an empty capability response." : "Capability request validation failed.",
                result.ErrorMessage);
        }

        [Fact]
        public async Task BuildConfigPayload_HashesKeyAndDeviceIdAsUpperHexInUtf16()
        {
            var wrapper = new Wrapper(Options(OpenStore(), null));

            ConfigPayload payload = await wrapper.BuildConfigPayloadAsync(new ConfigPayloadRequest { DeviceId = DeviceId });

            // This is the fixed expected hash for this device id and the store's hashing key,
            // compared as 32 upper-case hex characters.
            Assert.Equal("5E463636A10E9B0DA873D72AF541D7DC", payload.ConfigContent);
            // Encoding.Unicode is UTF-16 little-endian, so the 32-character hex text becomes 64
            // credential bytes.
            Assert.Equal(Encoding.Unicode.GetBytes(payload.ConfigContent), payload.HashedCredentialBytes);
            Assert.Equal(ConfigPath, payload.TargetConfigPath);
        }

        [Theory]
        [InlineData(false, DeviceId, "No private key provider is configured; the CONFIG payload cannot be generated.")]
        [InlineData(true, "Tesys_0A:1B", "A CONFIG payload request with a valid device id is required.")]
        public async Task BuildConfigPayload_ReportsWhyNoCredentialWasMade(bool withKey, string deviceId, string expectedMessage)
        {
            FlexNetWrapperOptions options = Options(OpenStore(), null);
            // The key provider is kept unless withKey is false, so one row checks a missing key
            // and the other a short device id.
            options.PrivateKeyProvider = withKey ? options.PrivateKeyProvider : null;

            ConfigPayload payload = await new Wrapper(options).BuildConfigPayloadAsync(new ConfigPayloadRequest { DeviceId = deviceId });

            // Failure throws nothing: it returns an empty ConfigContent and exactly one diagnostic
            // message.
            Assert.Equal(string.Empty, payload.ConfigContent);
            Assert.Equal(new[] { expectedMessage }, payload.DiagnosticMessages);
        }

        [Fact]
        public async Task Repackage_PutsTheCredentialIntoTheConfigEntry()
        {
            var wrapper = new Wrapper(Options(OpenStore(), null));
            ValidationResult validation = await wrapper.ValidatePackageAsync(new PackageValidationRequest { ZipFilePath = WriteOuterPackage(Payload(), Signer()) });
            // The payload is built after validation and both feed the repackage request, which
            // needs the validated artifact.
            ConfigPayload payload = await wrapper.BuildConfigPayloadAsync(new ConfigPayloadRequest { DeviceId = DeviceId });
            var progress = new RecordingProgress();

            ResourcePackageResult result = await wrapper.ApplyConfigAndRepackageAsync(
                new RepackageRequest { ValidatedPackage = validation.ValidatedArtifact, ConfigPayload = payload }, progress);

            Assert.Equal("Success", result.ResponseType);
            // Repackaging reports 95 then 100; validation above received no progress object, so
            // none of its values appear.
            Assert.Equal(new[] { 95, 100 }, progress.Percents);
            // A successful repackage deletes the snapshot it consumed.
            Assert.False(File.Exists(validation.ValidatedArtifact.SnapshotZipFilePath));
            using (var zip = new ZipArchive(new MemoryStream(result.PackageBytes), ZipArchiveMode.Read))
            {
                // The CONFIG entry now holds the UTF-16 credential bytes, while the other payload
                // entry is copied unchanged.
                Assert.Equal(payload.HashedCredentialBytes, ReadEntry(zip, ConfigPath));
                Assert.Equal(Encoding.UTF8.GetBytes("<project/>"), ReadEntry(zip, "TERA_Interface/PROJECT.xml"));
            }
        }

        [Fact]
        public async Task Repackage_RefusesASnapshotChangedAfterValidation()
        {
            var wrapper = new Wrapper(Options(OpenStore(), null));
            ValidationResult validation = await wrapper.ValidatePackageAsync(new PackageValidationRequest { ZipFilePath = WriteOuterPackage(Payload(), Signer()) });
            ConfigPayload payload = await wrapper.BuildConfigPayloadAsync(new ConfigPayloadRequest { DeviceId = DeviceId });
            // Appending one byte makes the snapshot differ from what was validated.
            File.AppendAllText(validation.ValidatedArtifact.SnapshotZipFilePath, " ");
            var progress = new RecordingProgress();

            ResourcePackageResult result = await wrapper.ApplyConfigAndRepackageAsync(
                new RepackageRequest { ValidatedPackage = validation.ValidatedArtifact, ConfigPayload = payload }, progress);

            // The test removes the refused snapshot itself; File.Delete does not throw if the file
            // is already gone.
            File.Delete(validation.ValidatedArtifact.SnapshotZipFilePath);
            Assert.Null(result.PackageBytes);
            // Progress stops at 95, so the change is caught before the final report.
            Assert.Equal(new[] { 95 }, progress.Percents);
        }

        [Fact]
        public void CredentialStore_ServesTheValuesOfTheDecryptedDocument()
        {
            using (CertificateManagerDataStore store = OpenStore())
            {
                Assert.True(store.IsAvailable);
                // Lookup trims spaces and ignores case: ' hashing_key ' finds the HASHING_KEY
                // entry.
                Assert.Equal(Encoding.UTF8.GetBytes("test-hashing-key"), store.GetValue(" hashing_key "));
                Assert.Equal(Encoding.UTF8.GetBytes("uat-identity"), store.GetValue("IDENTITY_UAT"));
                // The UAT identity provider hands back the same bytes as the raw store lookup.
                Assert.Equal(Encoding.UTF8.GetBytes("uat-identity"), SecureProviderFactory.CreateIdentityProvider(FlexNetEnvironment.Uat, store).GetIdentityData());
            }
        }

        /// <summary>
        /// Each row changes the valid document in one place. A row may drop a credential, switch
        /// the hashing key to base64, add an unknown attribute, write the version as 1.0, add a
        /// namespace, or add a DOCTYPE. Any one of these makes the whole store unavailable.
        /// </summary>
        [Theory]
        [InlineData("<credential id=\"IDENTITY_PREPROD\" encoding=\"base64\">cHJlcHJvZC1pZGVudGl0eQ==</credential>", "")]
        [InlineData("encoding=\"utf8\">test-hashing-key", "encoding=\"base64\">dGVzdA==")]
        [InlineData("encoding=\"utf8\"", "encoding=\"utf8\" note=\"x\"")]
        [InlineData("version=\"1\"", "version=\"1.0\"")]
        [InlineData("version=\"1\"", "version=\"1\" xmlns=\"urn:x\"")]
        [InlineData("<credentials ", "<!DOCTYPE credentials []><credentials ")]
        public void CredentialStore_RejectsADocumentOutsideItsSchema(string text, string replacement)
        {
            // This guards the row itself: if the text were absent, Replace would leave the
            // document valid and the test would fail for the wrong reason.
            Assert.Contains(text, StoreXml);
            File.WriteAllText(Path.Combine(dir, StoreName), StoreXml.Replace(text, replacement));

            using (var store = new CertificateManagerDataStore("test", dir, StoreName))
            {
                Assert.False(store.IsAvailable);
                // An unavailable store yields no key provider at all.
                Assert.Null(SecureProviderFactory.CreateKeyProvider(store));
            }
        }

        /// <summary>
        /// A null response fails with the no-status text, and code 14 fails as a seat shortage.
        /// Code 3 fails only when the details name a known cause, the device-id code or the
        /// copies-exceeded text. Otherwise it passes with an empty message, even when the details
        /// merely look like an unavailable-id notice.
        /// </summary>
        [Theory]
        [InlineData(null, false, "The licence server returned no status entries.")]
        [InlineData(14, false, "No licence seat is left for this activation id: the feature count is insufficient.")]
        [InlineData(3, false, "The licence server rejected the device id.", "FLX_MS_CODE_DEVICE_ID_INVALID")]
        [InlineData(3, false, "No licence seat is left for this activation id: the feature count is insufficient.", "Activation id copies exceeds available copies")]
        [InlineData(3, true, "", "ACTIVATION_ID_UNAVAILABLE Consumed=1 Requested=1")]
        [InlineData(3, true, "", "an unlisted status")]
        public void StatusHandler_FailsOnlyOnStatusesItKnows(int? code, bool expectedValid, string expectedMessage, string details = "")
        {
            // Codes arrive as int so they can be inline data and are cast to the enum; the
            // response carries a single status entry.
            FakeResponse response = code == null ? null : new FakeResponse(new FakeStatus((MessageStatusCode)code.Value, details));

            var result = FlexNetStatusCodeHandler.ValidateCapabilityResponse(response);

            Assert.Equal(expectedValid, result.IsValid);
            Assert.Equal(expectedMessage, result.UserMessage);
        }

        [Fact]
        public async Task MacIdHasher_CredentialFileVerifiesOnlyForItsDevice()
        {
            string file = Path.Combine(dir, "CONFIG");
            var hasher = new MacIdHasher(SecureProviderFactory.CreateKeyProvider(OpenStore()));

            // The credential file is written for DeviceId and verifies only against that id;
            // changing the last octet to 50 fails.
            Assert.True(await hasher.GenerateCredentialFileAsync(DeviceId, file));

            Assert.True(await hasher.VerifyCredentialFileAsync(file, DeviceId));
            Assert.False(await hasher.VerifyCredentialFileAsync(file, "Tesys_0A:1B:2C:3D:4E:50"));
            // The stored hash equals the CONFIG payload expected earlier, so the hasher and
            // BuildConfigPayloadAsync produce the same value.
            Assert.Equal("5E463636A10E9B0DA873D72AF541D7DC", await hasher.ReadStoredHashAsync(file));
        }

        [Fact]
        public void ThumbprintPins_AreReadFromTheStoreFileOfTheEnvironment()
        {
            // As read, '#' lines are comments and each line is Name=values. Values split on ';',
            // ',' or space, lose their colons and are upper-cased, so 'ab:cd:ef; 12 34' gives
            // ABCDEF and 1234. AA,aa collapses to one AA, and Root= gives no pins.
            File.WriteAllText(Path.Combine(dir, "thumbprint_pins_uat"), "# pins\nSigner=ab:cd:ef; 12 34\nIssuer=AA,aa\nBogus=FF\nRoot=\n");
            var manager = new CertificatePersistenceManager();
            manager.Initialize("test", dir);

            ThumbprintPinningSet pins = new CertificateManagerThumbprintPinningProvider(manager).Load(FlexNetEnvironment.Uat);

            Assert.Equal(new[] { "ABCDEF", "1234" }, pins.SignerThumbprints);
            Assert.Equal(new[] { "AA" }, pins.IssuerThumbprints);
            Assert.Empty(pins.RootThumbprints);
            // No Prod pins file is written, so Prod loads with no pins at all.
            Assert.False(new CertificateManagerThumbprintPinningProvider(manager).Load(FlexNetEnvironment.Prod).HasAnyPins);
        }

        private FlexNetWrapperOptions Options(CertificateManagerDataStore store, PackageValidationService validator)
        {
            return new FlexNetWrapperOptions
            {
                IdentityDataProvider = SecureProviderFactory.CreateIdentityProvider(FlexNetEnvironment.Prod, store),
                PrivateKeyProvider = SecureProviderFactory.CreateKeyProvider(store),
                EndpointProvider = new StaticEnvironmentEndpointProvider(EnvironmentDefaults.ZallanexDeviceServicesEndpoints),
                TrustedStoragePath = Directory.CreateDirectory(Path.Combine(dir, "trusted")).FullName,
                PackageValidator = validator
            };
        }

        /// <summary>
        /// This is the store document in the form the store accepts. The rejection theory edits
        /// this exact text, so changing it can break those rows.
        /// </summary>
        private static string StoreXml =>
            "<credentials version=\"1\">" +
            "<credential id=\"IDENTITY_PROD\" encoding=\"base64\">cHJvZC1pZGVudGl0eQ==</credential>" +
            "<credential id=\"IDENTITY_UAT\" encoding=\"base64\">dWF0LWlkZW50aXR5</credential>" +
            "<credential id=\"IDENTITY_PREPROD\" encoding=\"base64\">cHJlcHJvZC1pZGVudGl0eQ==</credential>" +
            "<credential id=\"HASHING_KEY\" encoding=\"utf8\">test-hashing-key</credential></credentials>";

        private CertificateManagerDataStore OpenStore()
        {
            // Each open rewrites the valid document, so every store starts from the same content,
            // even after a test wrote an edited one.
            File.WriteAllText(Path.Combine(dir, StoreName), StoreXml);
            return new CertificateManagerDataStore("test", dir, StoreName);
        }

        /// <summary>
        /// A fresh certificate is loaded from signer.pfx with an empty password on each call, its
        /// key marked exportable.
        /// </summary>
        private static X509Certificate2 Signer() => new X509Certificate2(Path.Combine(DataDir, "signer.pfx"), string.Empty, X509KeyStorageFlags.Exportable);

        /// <summary>A provider trusting one certificate, found by file name beside the test assembly as the provider looks.</summary>
        private EmbeddedCertificateProvider Trust(X509Certificate2 certificate)
        {
            // A random name per call keeps providers from sharing a file; only the Prod
            // environment is mapped to it.
            string name = "flexnet_trusted_" + Guid.NewGuid().ToString("N") + ".cer";
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            File.WriteAllBytes(file, certificate.RawData);
            certificateFiles.Add(file);
            return new EmbeddedCertificateProvider(new Dictionary<FlexNetEnvironment, string> { { FlexNetEnvironment.Prod, name } });
        }

        private static byte[] Sign(byte[] payload, X509Certificate2 signer)
        {
            // Passing true makes the signature detached: the encoded CMS holds no content, so
            // verification needs the payload entry from the zip.
            var cms = new SignedCms(new ContentInfo(payload), true);
            // The digest is set by object identifier to SHA-256.
            cms.ComputeSignature(new CmsSigner(signer) { DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1") });
            return cms.Encode();
        }

        /// <summary>
        /// The inner zip holds the CONFIG entry and PROJECT.xml; different config text gives
        /// different bytes, which the tamper case relies on.
        /// </summary>
        private static byte[] Payload(string config = "placeholder") =>
            ZipBytes((ConfigPath, Encoding.UTF8.GetBytes(config)), ("TERA_Interface/PROJECT.xml", Encoding.UTF8.GetBytes("<project/>")));

        private string WriteOuterPackage(byte[] payload, X509Certificate2 signer) =>
            WriteZip("package.zip", ("TeSys_Interface.zip", payload), ("signed.bin", Sign(payload, signer)));

        private string WriteZip(string name, params (string Name, byte[] Content)[] entries)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, ZipBytes(entries));
            return path;
        }

        private static byte[] ZipBytes(params (string Name, byte[] Content)[] entries)
        {
            var buffer = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed, and disposing
            // the archive writes the zip's central directory, so ToArray must follow the using
            // block.
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (var (name, content) in entries)
                {
                    using (Stream stream = zip.CreateEntry(name).Open())
                    {
                        stream.Write(content, 0, content.Length);
                    }
                }
            }
            return buffer.ToArray();
        }

        private static byte[] ReadEntry(ZipArchive zip, string name)
        {
            var buffer = new MemoryStream();
            // GetEntry returns null for a missing name, so Open then throws and the test fails.
            using (Stream stream = zip.GetEntry(name).Open())
            {
                stream.CopyTo(buffer);
            }
            return buffer.ToArray();
        }

        private sealed class RecordingProgress : IProgress<WrapperProgressUpdate>
        {
            /// <summary>
            /// Percents are recorded in report order, so tests compare the exact sequence.
            /// </summary>
            public List<int> Percents { get; } = new List<int>();

            public void Report(WrapperProgressUpdate value) => Percents.Add(value.Percent);
        }

        private sealed class FakeStatus : IResponseStatus
        {
            public FakeStatus(MessageStatusCode code, string details)
            {
                Code = code;
                Details = details;
            }

            /// <summary>
            /// Only Code and Details vary between instances; the other members hold fixed values.
            /// </summary>
            public ResponseStatusType Type => default;
            public string TypeDescription => "Error";
            public MessageStatusCode Code { get; }
            public string CodeDescription => string.Empty;
            public string Details { get; }
        }

        private sealed class FakeResponse : ICapabilityResponse
        {
            public FakeResponse(params IResponseStatus[] statuses)
            {
                Status = statuses;
            }

            public string CorrelationId => "corr-1";
            public IList<IResponseStatus> Status { get; }
            public IDictionary<string, IList<string>> HostIds => new Dictionary<string, IList<string>>();
        }
    }
}
