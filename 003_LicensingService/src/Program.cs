/*
 * Console entry point that first compares the SHA-256 digest of the license wrapper assembly with
 * an embedded value and exits with code 1 on mismatch. The first argument selects an action.
 * "CheckoutStartup" tries a normal checkout and falls back to trial activation. "ActivateStartup"
 * runs activation through the license manager. An optional second argument sets LanguageCode,
 * which must happen before any License call because the wrapper is created with it. License data
 * is written to standard output as serialized JSON, errors go to standard error, and the exit code
 * is 0 on success and 1 otherwise.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using LicensingSerializeDeserialize;

namespace Licensing.Service
{
        public static class Program
        {
            /// <summary>
            /// Product and feature identifiers passed to the library wrapper and used by License
            /// for every checkout.
            /// </summary>
            internal const string ProductName = "SoMove";
        internal const string ProductVersion = "02.00";
        internal const string FeatureName = "SOV_SOMOVE";
        internal const string FeatureVersion = "02.08";
        /// <summary>
        /// Language code read by License when it creates the wrapper; Main may replace it from the
        /// second argument.
        /// </summary>
        internal static uint LanguageCode = 1033;

        /// <summary>
        /// Activation id used for license activation.
        /// </summary>
        private static char[] _activationKey = "YOUR-ACTIVATION-ID".ToCharArray();
        /// <summary>
        /// Expected 32-byte SHA-256 digest of the wrapper assembly file, compared by ComputeHash.
        /// </summary>
        private static readonly byte[] Key =
        {
            0xF4, 0x93, 0x74, 0x64, 0x2A, 0x00, 0x49, 0xED,
            0x20, 0xB7, 0xE4, 0x04, 0xC1, 0x3E, 0xBD, 0x3E,
            0xDC, 0xA5, 0xB2, 0x4F, 0xC6, 0xD1, 0x76, 0xB3,
            0x3A, 0x48, 0x72, 0xDE, 0xA8, 0xF8, 0x2E, 0x3B
        };

        /// <summary>
        /// Error entries gathered during CheckoutStartup and trial activation, written together to
        /// standard error.
        /// </summary>
        private static List<ErrorResult> _listErrorResult;
        private static SecureString _secureActivationId;

        /// <summary>
        /// Builds a new SecureString from the held characters on each read, then clears the array
        /// reference.
        /// </summary>
        public static SecureString SecureActivationId
        {
            get
            {
                _secureActivationId = new SecureString();
                if (_activationKey.Length > 0)
                {
                    foreach (var k in _activationKey)
                    {
                        _secureActivationId.AppendChar(k);
                    }
                }
                _activationKey=null;
                return _secureActivationId;
            }
        }

        /// <summary>
        /// Runs the integrity check before parsing arguments, so a mismatched wrapper stops every
        /// action.
        /// </summary>
        public static int Main(string[] args)
        {
            _listErrorResult = new List<ErrorResult>();
                if (!ComputeHash())
                {
                    var error = new ErrorResult() {Caption = Messages.Load_Error, Message = Messages.SELMBrickLoad_Failed};
                    _listErrorResult.Add(error);
                    Console.Error.WriteLine(SerializeDeserialize.SerializeErrorResult(_listErrorResult));
                    // Ends the process directly with code 1 after writing the error list.
                    Environment.Exit(1);
            }

            if (args.Length == 0)
            {
                return 1;
            }

            // TryParse sets LanguageCode to 0 when parsing fails, so the default is restored. With
            // one argument, or more than two, the current value is kept.
            if (args.Length == 2 && !uint.TryParse(args[1], out LanguageCode))
            {
                LanguageCode = 1033;
            }

            if (args[0] == "CheckoutStartup")
            {
                var result = CheckoutStartup();
                if (!result)
                {
                     // trial may be expired or about to expire - try to activate it again
                    result = ActivateTrialLicense();
                }
                if (!result)
                {
                    // The list may hold entries from both attempts, or none when only the quietly
                    // traced checkout codes occurred.
                    Console.Error.WriteLine(SerializeDeserialize.SerializeErrorResult(_listErrorResult));
                }
                return result ? 0 : 1;
            }

            // This path writes its own error object, so Main only maps the result to an exit code.
            if (args[0] == "ActivateStartup")
            {
                if (!ActivateStartup())
                {
                    return 1;
                }
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Copies every ICheckout property into a LicenseResult and writes it to standard output.
        /// On failure an error entry is added only when the caption or the message is non-empty.
        /// </summary>
        public static bool CheckoutStartup()
        {
            ICheckout checkout;
            string errorCaption;
            string errorMessage;
            if (License.CheckoutStartup(out checkout, out errorCaption, out errorMessage))
            {
                var Resp = new LicenseResult()
                {
                    FeatureName = checkout.FeatureName,
                    FeatureVersion = checkout.FeatureVersion,
                    ProductName = checkout.ProductName,
                    ProductVersion = checkout.ProductVersion,
                    IsDetachedLicense = checkout.IsDetachedLicense,
                    IsExpiringLicense = checkout.IsExpiringLicense,
                    IsFloatingLicense = checkout.IsFloatingLicense,
                    IsFreeLicense = checkout.IsFreeLicense,
                    IsTrialLicense = checkout.IsTrialLicense,
                    ExpirationDate = checkout.ExpirationDate,
                    IssueDate = checkout.IssueDate,
                    StartDate = checkout.StartDate,
                    ExpirationInDays = checkout.ExpirationInDays,
                };
                Console.Out.Write(SerializeDeserialize.Serialize(Resp));
                return true;
            }
            if (!string.IsNullOrEmpty(errorCaption) || !string.IsNullOrEmpty(errorMessage))
            {
                var errorResult = new ErrorResult()
                {
                    Caption = errorCaption,
                    Message = errorMessage,
                };
                _listErrorResult.Add(errorResult);
            }
            return false;
        }

        public static bool ActivateTrialLicense()
        {
            ICheckout checkout;
            string errorCaption;
            string errorMessage;
            if (License.ActivateTrialLicense(out checkout, out errorCaption, out errorMessage))
            {
                var Resp = new LicenseResult()
                {
                    FeatureName = checkout.FeatureName,
                    FeatureVersion = checkout.FeatureVersion,
                    ProductName = checkout.ProductName,
                    ProductVersion = checkout.ProductVersion,
                    IsDetachedLicense = checkout.IsDetachedLicense,
                    IsExpiringLicense = checkout.IsExpiringLicense,
                    IsFloatingLicense = checkout.IsFloatingLicense,
                    IsFreeLicense = checkout.IsFreeLicense,
                    IsTrialLicense = checkout.IsTrialLicense,
                    ExpirationDate = checkout.ExpirationDate,
                    IssueDate = checkout.IssueDate,
                    StartDate = checkout.StartDate,
                    ExpirationInDays = checkout.ExpirationInDays,
                };
                Console.Out.Write(SerializeDeserialize.Serialize(Resp));
                return true;
            }
            if (!string.IsNullOrEmpty(errorCaption) || !string.IsNullOrEmpty(errorMessage))
            {
                var errorResult = new ErrorResult()
                {
                    Caption = errorCaption,
                    Message = errorMessage,
                };
                _listErrorResult.Add(errorResult);
            }
            return false;
        }
        
        /// <summary>
        /// Same mapping as CheckoutStartup, but a failure is written straight to standard error as
        /// a single ErrorResult object rather than added to the list.
        /// </summary>
        public static bool ActivateStartup()
        {
            ICheckout checkout;
            string errorCaption;
            string errorMessage;

            if (License.ActivateStartup(out checkout, out errorCaption, out errorMessage))
            {
                var Resp = new LicenseResult()
                {
                    FeatureName = checkout.FeatureName,
                    FeatureVersion = checkout.FeatureVersion,
                    ProductName = checkout.ProductName,
                    ProductVersion = checkout.ProductVersion,
                    IsDetachedLicense = checkout.IsDetachedLicense,
                    IsExpiringLicense = checkout.IsExpiringLicense,
                    IsFloatingLicense = checkout.IsFloatingLicense,
                    IsFreeLicense = checkout.IsFreeLicense,
                    IsTrialLicense = checkout.IsTrialLicense,
                    ExpirationDate = checkout.ExpirationDate,
                    IssueDate = checkout.IssueDate,
                    StartDate = checkout.StartDate,
                    ExpirationInDays = checkout.ExpirationInDays,
                };
                Console.Out.Write(SerializeDeserialize.Serialize(Resp));
                return true;
            }
            if (!string.IsNullOrEmpty(errorCaption) || !string.IsNullOrEmpty(errorMessage))
            {
                var errorResult = new ErrorResult()
                {
                    Caption = errorCaption,
                    Message = errorMessage,
                };
                Console.Error.Write(SerializeDeserialize.Serialize(errorResult));
            }
            return false;
        }

        /// <summary>
        /// Finds the file that holds the wrapper assembly, hashes its bytes with SHA-256 and
        /// compares the hash with Key. A missing location or file gives false.
        /// </summary>
        public static bool ComputeHash()
        {
            var result = false;
            var assembly = Assembly.GetAssembly(typeof(LMBrickDotNetWrapper.LMBrickWrapper));
            if (assembly != null && assembly.Location != null && File.Exists(assembly.Location))
            {
                using (var sha256 = SHA256.Create())
                {
                    using (var stream = File.OpenRead(assembly.Location))
                    {
                        var hash = sha256.ComputeHash(stream);
                        if (SequenceEqual(Key, hash, null))
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Compares two byte sequences element by element, with the default comparer when none is
        /// given. Unequal lengths give false: with 32 bytes against 31, the second enumerator runs
        /// out on the 32nd step. A null sequence also gives false.
        /// </summary>
        private static bool SequenceEqual(IEnumerable<byte> first, IEnumerable<byte> second, IEqualityComparer<byte> comparer)
        {
            if (comparer == null)
                comparer = EqualityComparer<byte>.Default;
            if (first != null && second != null)
            {
                using (var enumerator = first.GetEnumerator())
                {
                    using (var enumerator2 = second.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            if (!enumerator2.MoveNext() || !comparer.Equals(enumerator.Current, enumerator2.Current))
                            {
                                return false;
                            }
                        }
                        // Catches the case where the second sequence is longer than the first.
                        if (enumerator2.MoveNext())
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Caption and message pair serialized to standard error, singly or in a list.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class ErrorResult
    {
        public string Caption { get; set; }
        public string Message { get; set; }
    }
    /// <summary>
    /// Serialized to standard output on success; fields mirror the ICheckout properties one to one.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class LicenseResult
    {
        public string FeatureName { get; set; }
        public string FeatureVersion { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public bool IsDetachedLicense { get; set; }
        public bool IsExpiringLicense { get; set; }
        public bool IsFloatingLicense { get; set; }
        public bool IsFreeLicense { get; set; }
        public bool IsTrialLicense { get; set; }
        public string ExpirationDate { get; set; }
        public string IssueDate { get; set; }
        public string StartDate { get; set; }
        public uint ExpirationInDays { get; set; }
    }
}
