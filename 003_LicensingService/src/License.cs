/*
 * Wraps a native license-manager library in a static facade that checks out one startup feature
 * license and returns it as an ICheckout. The Protected property lazily creates the library
 * objects and hooks process-exit cleanup. Each entry point then takes the sync lock, opens a fresh
 * job handle, checks out the feature and stores the result in the startup field. When the license
 * server exits, the library callback frees the job, marks the checkout with the Job.Null sentinel
 * and raises Broken on a pool thread. Disposing the checkout checks the feature back in only while
 * its job is still the current one.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;

using CommonLmBrick = LMBrickDotNetWrapper.CommonLoadBrick;
using LmBrick = LMBrickDotNetWrapper.LMBrickWrapper;
using LmBrickCallbackStruct = LMBrickDotNetWrapper.CallbackHandlerStruct;
using LmBrickCallback = LMBrickDotNetWrapper.LMLicenseServerExitCallHandler;
using LmBrickFeatureInfo = LMBrickDotNetWrapper.FeatureInfo;

namespace Licensing.Service
{
    internal static class License
    {
        /// <summary>
        /// Raw result code of the latest library call made inside Checkout. Zero means success; any
        /// other value is passed to GetErrorMessage to build a trace line.
        /// </summary>
        public static uint CheckoutResult;
        private const uint DefaultLanguage = 1033;

        /// <summary>
        /// Guards the static fields below. The entry points, Terminate, Checkin and the server-exit
        /// handlers all take it before reading or changing job or startup.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// Collapses every run of newline characters into one space so a library message becomes a
        /// single trace line, e.g. "Caption\r\n\r\nText" becomes "Caption Text".
        /// </summary>
        private static readonly Regex regex = new Regex($"[{Environment.NewLine}]+", RegexOptions.Compiled);

        /// <summary>
        /// The single checkout handed out. CheckoutStartup refuses to run while it is set; Checkin,
        /// Terminate and RaiseBroken clear it.
        /// </summary>
        private static StartupCheckout startup;
        private static CommonLmBrick brick;
        private static LmBrick wrapper;
        /// <summary>
        /// Callback table passed to every LMInitJob call. Holding it in a static field keeps the
        /// delegate inside it reachable for as long as the class is loaded.
        /// </summary>
        private static LmBrickCallbackStruct handlers;
        /// <summary>
        /// Its OnTerminate is hooked to process exit and unhandled exceptions. Terminate unhooks it
        /// and sets the field to null.
        /// </summary>
        private static Disposable disposable = new Disposable();
        /// <summary>
        /// Current library job handle, or null when no job is open. FreeJob sets it to null whether
        /// or not the library call succeeds.
        /// </summary>
        private static Job job;

        /// <summary>
        /// Initializes the library once with double-checked locking: the outer null test skips the
        /// lock after the first call, and the inner test stops two racing threads from both
        /// creating the loader.
        /// </summary>
        private static bool Protected
        {
            get
            {
                if (brick == null)
                {
                    lock (sync)
                    {
                        if (brick == null)
                        {
                            // Cleanup is hooked before the library objects are created, so
                            // Terminate runs at exit whichever of them got created.
                            AppDomain.CurrentDomain.ProcessExit += disposable.OnTerminate;
                            AppDomain.CurrentDomain.UnhandledException += disposable.OnTerminate;
                            brick = new CommonLmBrick(Program.ProductName, Program.ProductVersion, true);
                            // When the loader reports that it is not initialized, wrapper and
                            // handlers stay unset and only an error is traced.
                            if (brick.IsInitialized)
                            {
                                wrapper = new LmBrick(Program.ProductName, Program.ProductVersion, Program.LanguageCode);
                                handlers = new LmBrickCallbackStruct
                                {
                                    LMLicenseServerExitCallHandlerPointer = OnLicenseServerExit
                                };
                                System.Diagnostics.Trace.TraceInformation(Messages.LMBrickInitialized);
                            }
                            else
                            {
                                System.Diagnostics.Trace.TraceError(Messages.LMBrickAlreadyInitialized);
                            }
                        }
                    }
                }
                // Returns true in every case, including when the loader did not initialize.
                return true;
            }
        }

        /// <summary>
        /// Asks the library for the caption and message text that belong to a result code.
        /// </summary>
        private static void GetErrorMessage(uint error, out string caption, out string message)
        {
            wrapper.LMGetErrorMessage(error, out caption, out message);
        }

        /// <summary>
        /// Joins caption and message through the Messages.LMGetErrorMessage format into one line.
        /// It returns null when both are empty, so callers fall back to their own "??" format that
        /// includes the raw code.
        /// </summary>
        private static string GetErrorMessage(uint error)
        {
            GetErrorMessage(error, out string caption, out string message);
            return !string.IsNullOrEmpty(caption) || !string.IsNullOrEmpty(message)
                ? regex.Replace(string.Format(Messages.LMGetErrorMessage, caption, message), " ") : null;
        }

        /// <summary>
        /// Releases the job first, because FreeJob still needs the wrapper. It then disposes the
        /// wrapper and the loader and removes the exit hooks. Each step checks for null, so running
        /// it twice does nothing more.
        /// </summary>
        private static void Terminate()
        {
            lock (sync)
            {
                FreeJob();
                // A full fence, so the cleared job field is visible to OnLicenseServerExit, which
                // reads it before taking the lock.
                Thread.MemoryBarrier();
                if (wrapper != null)
                {
                    wrapper.Dispose();
                    System.Diagnostics.Trace.TraceInformation(Messages.LMBrickWrapperDisposed);
                    wrapper = null;
                }
                if (brick != null)
                {
                    brick.Dispose();
                    System.Diagnostics.Trace.TraceInformation(Messages.CommonLoadBrickDisposed);
                    brick = null;
                }
                startup = null;
                if (disposable != null)
                {
                    AppDomain.CurrentDomain.UnhandledException -= disposable.OnTerminate;
                    AppDomain.CurrentDomain.ProcessExit -= disposable.OnTerminate;
                    disposable = null;
                }
            }
        }

        /// <summary>
        /// Performs the first checkout. VerifyStartup throws if a startup checkout already exists.
        /// On success the feature info and the job used for it are wrapped in a StartupCheckout
        /// that becomes the startup field. Every failure path returns false with a null checkout.
        /// </summary>
        internal static bool CheckoutStartup(out ICheckout checkout, out string errorCaption, out string errorMessage)
        {
            errorCaption = null;
            errorMessage = null;
            
            if (Protected)
            {
                lock (sync)
                {
                    VerifyStartup();
                    // Any job left from an earlier attempt is released, so the checkout always
                    // runs on a newly initialized job.
                    FreeJob();
                    if (EnsureJob() && Checkout(Program.FeatureName, Program.FeatureVersion, job.Value, out LmBrickFeatureInfo info,
                                                out errorCaption, out errorMessage))
                    {
                        startup = new StartupCheckout(info, job);
                        checkout = startup;
                        return true;
                    }
                }
            }

            checkout = null;
            return false;
        }

        private static void VerifyStartup()
        {
            if (startup != null)
            {
                throw new InvalidOperationException(Messages.StartupLicenseChecked);
            }
        }

        /// <summary>
        /// Checks out the feature, then reads its info. Result zero means success. The error
        /// outputs are set only for checkout failures outside the two codes handled below. Failures
        /// of the info or list calls are traced and leave the outputs null.
        /// </summary>
        private static bool Checkout(string feature, string version, uint job, out LmBrickFeatureInfo info, out string errorCaption,
                                     out string errorMessage)
        {
            info = default(LmBrickFeatureInfo);
            errorCaption = null;
            errorMessage = null;
            CheckoutResult = wrapper.LMCheckoutFeature(job, feature, version);
            if (CheckoutResult == 0)
            {
                System.Diagnostics.Trace.TraceInformation(string.Format(Messages.LMCheckoutFeature, feature, version));
                CheckoutResult = wrapper.LMGetFeatureInfo(job, feature, ref info);
                if(CheckoutResult != 0)
                {
                    System.Diagnostics.Trace.TraceError(GetErrorMessage(CheckoutResult) ??
                                                        string.Format(Messages.LMGetFeatureInfoError, CheckoutResult, feature, version));
                    return false;
                }
                // A trial result is refined: the feature list is searched for a non-trial entry
                // with the same name and version. The first match replaces info; with no match the
                // trial info is kept.
                if (info.IsTrialLicense)
                {
                    // 300 is the array capacity. featurecount is passed by reference and read back
                    // as the number of entries filled, which bounds the loop below.
                    uint featurecount  = 300;
                    var featurelist = new LmBrickFeatureInfo[featurecount];
                    CheckoutResult = wrapper.LMGetFeatureList(job, ref featurelist, ref featurecount);
                    if (CheckoutResult != 0)
                    {
                        System.Diagnostics.Trace.TraceError(GetErrorMessage(CheckoutResult) ??
                                                            string.Format(Messages.LMGetFeatureListError, CheckoutResult, feature, version));
                        return false;
                    }
                    for (int i = 0; i < featurecount; i++)
                    {
                        if (featurelist[i].FeatureName == info.FeatureName && 
                            featurelist[i].FeatureVersion == info.FeatureVersion &&
                            !featurelist[i].IsTrialLicense)
                        {
                            info = featurelist[i];
                            break;
                        }
                    }
                }
                return true;

            }
            // These two codes are traced only as information and leave errorCaption and
            // errorMessage null. Program therefore records no error entry, and Main goes on to try
            // trial activation.
            if (CheckoutResult == 2147484160 || CheckoutResult == 2147484175)
            {
                System.Diagnostics.Trace.TraceInformation(GetErrorMessage(CheckoutResult) ??
                                                          string.Format(Messages.LMCheckoutFeatureError, CheckoutResult, feature, version));
            }
            else
            {
                // Any other code fills the outputs with the library's caption and message for the
                // caller to report.
                GetErrorMessage(CheckoutResult, out errorCaption, out errorMessage);
                System.Diagnostics.Trace.TraceError(GetErrorMessage(CheckoutResult) ??
                                                    string.Format(Messages.LMCheckoutFeatureError, CheckoutResult, feature, version));
            }
            return false;
        }

        /// <summary>
        /// Opens a job only when none exists and registers the handlers table with it. The local
        /// out variable hides the field, which is why the field is written as License.job.
        /// </summary>
        private static bool EnsureJob()
        {
            if (job == null)
            {
                uint result = wrapper.LMInitJob(out uint job, ref handlers);
                if (result == 0)
                {
                    System.Diagnostics.Trace.TraceInformation(Messages.LMInitJob);
                    License.job = new Job(job);
                    return true;
                }
                System.Diagnostics.Trace.TraceError(GetErrorMessage(result) ?? string.Format(Messages.LMInitJobError, result));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Frees the current job and clears the field even if LMFreeJob reports an error, so the
        /// next EnsureJob always opens a new job.
        /// </summary>
        private static void FreeJob()
        {
            if (job != null)
            {
                uint result = wrapper.LMFreeJob(job.Value);
                if (result == 0)
                {
                    System.Diagnostics.Trace.TraceInformation(Messages.LMFreeJob);
                }
                else
                {
                    System.Diagnostics.Trace.TraceError(GetErrorMessage(result) ?? string.Format(Messages.LMFreeJobError, result));
                }
                job = null;
            }
        }

        /// <summary>
        /// Acts only when the given checkout is still the stored startup. It checks in and frees
        /// the job only if the checkout's job is the current one. After a server exit its job is
        /// Job.Null, so just the startup field is cleared.
        /// </summary>
        private static void Checkin(StartupCheckout checkout)
        {
            lock (sync)
            {
                if (startup == checkout)
                {
                    if (checkout.Job == job)
                    {
                        Checkin(checkout.FeatureName, job.Value);
                        FreeJob();
                    }
                    startup = null;
                }
            }
        }

        private static void Checkin(string feature, uint job)
        {
            uint result = wrapper.LMCheckinFeature(job, feature);
            if (result == 0)
            {
                System.Diagnostics.Trace.TraceInformation(string.Format(Messages.LMCheckinFeature, feature));
            }
            else
            {
                System.Diagnostics.Trace.TraceError(GetErrorMessage(result) ?? string.Format(Messages.LMCheckinFeatureError, feature, result));
            }
        }

        /// <summary>
        /// Library callback for a server exit. Under the lock it frees the job and marks the
        /// startup checkout with Job.Null, which lets RaiseBroken and Checkin recognize the lost
        /// license.
        /// </summary>
        private static void OnLicenseServerExit(string feature)
        {
            if (job != null)
            {
                lock (sync)
                {
                    if (job != null)
                    {
                        FreeJob();
                        if (startup != null)
                        {
                            startup.Job = Job.Null;
                        }
                    }
                }
            }
            // Broken is raised on a pool thread rather than inside the library callback.
            ThreadPool.QueueUserWorkItem(RaiseBroken, feature);
        }

        /// <summary>
        /// Detaches the startup checkout under the lock only if its feature name matches and its
        /// job is Job.Null. Handlers then run after the lock is released, so user code never runs
        /// while sync is held.
        /// </summary>
        private static void RaiseBroken(object state)
        {
            var feature = state as string;
            var list = new System.Collections.Generic.List<FeatureCheckout>();
            lock (sync)
            {
                if (startup != null && startup.FeatureName == feature && startup.Job == Job.Null)
                {
                    list.Add(startup);
                    startup = null;
                }
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].OnBroken();
            }
        }

        /// <summary>
        /// Asks the library to activate a trial on a job. Accepted outcomes are then checked out on
        /// a fresh job, as in CheckoutStartup.
        /// </summary>
        internal static bool ActivateTrialLicense(out ICheckout checkout, out string errorCaption, out string errorMessage)
        {
            errorCaption = null;
            errorMessage = null;
            uint leftDays = 0;
            if (Protected)
            {
                lock (sync)
                {
                    if (EnsureJob())
                    {
                        uint result = wrapper.LMActivateTrialLicense(job.Value);
                        if (result == 2147485701)
                        {
                            wrapper.LMGetReminderInfo(job.Value, ref leftDays);
                        }

                        // Result 0 is accepted. For the other code, the remaining days decide:
                        // e.g. leftDays 5 is accepted and leftDays 0 falls through and returns
                        // false without setting the error outputs.
                        if (result == 0 || (result == 2147485701 && leftDays > 0))
                        {
                            FreeJob();
                            if (EnsureJob() && Checkout(Program.FeatureName, Program.FeatureVersion, job.Value,
                                                        out LmBrickFeatureInfo info, out errorCaption, out errorMessage))
                            {
                                startup = new StartupCheckout(info, job);
                                checkout = startup;
                                return true;
                            }
                        }
                        else
                        {
                            GetErrorMessage(result, out errorCaption, out errorMessage);
                            System.Diagnostics.Trace.TraceError(GetErrorMessage(result) ?? string.Format(Messages.LMActivateTrialLicenseError,
                                                          result));
                        }
                    }
                }
            }

            checkout = null;
            return false;
        }
        
        /// <summary>
        /// Launches the library's license manager with an activation command. After a successful
        /// launch the feature is checked out on a new job. After a failed launch an already
        /// installed non-trial license is accepted instead.
        /// </summary>
        internal static bool ActivateStartup(out ICheckout checkout, out string errorCaption, out string errorMessage)
        {
            errorCaption = null;
            errorMessage = null;
            if (Protected)
            {
                lock (sync)
                {
                    if (EnsureJob())
                    {
                        // Builds a command of the form "ACTIVATE id=<activation id>
                        // product=<ProductName> version=<ProductVersion>".
                        string activationKey = "ACTIVATE id=" + GetActivationKey(Program.SecureActivationId) +
                                               " product=" + Program.ProductName +
                                               " version=" + Program.ProductVersion;
                                               
                        uint result = wrapper.LMLaunchLicenseManager(job.Value, activationKey);
                        if (result == 0)
                        {
                            FreeJob();
                            if (EnsureJob() && Checkout(Program.FeatureName, Program.FeatureVersion, job.Value,
                                out LmBrickFeatureInfo info, out errorCaption, out errorMessage))
                            {
                                startup = new StartupCheckout(info, job);
                                checkout = startup;
                                return true;
                            }
                        }
                        else
                        {
                            GetErrorMessage(result, out errorCaption, out errorMessage);
                            // The launch error is saved because the fallback Checkout call
                            // overwrites the error outputs.
                            var caption = errorCaption;
                            var message = errorMessage;
                            System.Diagnostics.Trace.TraceError(GetErrorMessage(result) ?? string.Format(Messages.LMActivateFreeLicenseByWebError,
                                                          result));
                            FreeJob();
                            LmBrickFeatureInfo installedInfo;
                            // A trial license found here is not accepted, so only a real installed
                            // license can stand in for a failed activation.
                            if (EnsureJob() && Checkout(Program.FeatureName, Program.FeatureVersion, job.Value,
                                out installedInfo, out errorCaption, out errorMessage) && !installedInfo.IsTrialLicense)
                            {
                                startup = new StartupCheckout(installedInfo, job);
                                checkout = startup;
                                return true;
                            }
                            else
                            {
                                // The saved launch error is restored, so the caller reports why
                                // activation failed rather than why the fallback checkout failed.
                                errorCaption = caption;
                                errorMessage = message;
                            }
                        }
                    }
                }
            }
        
            checkout = null;
            return false;
        }

        /// <summary>
        /// Copies the secure string into unmanaged memory, reads it back as a managed string and
        /// zeroes and frees the unmanaged buffer in the finally block.
        /// </summary>
        internal static string GetActivationKey(SecureString activationID)
        {
            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(activationID);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        /// <summary>
        /// Derives from CriticalFinalizerObject so its finalizer gets the stronger guarantee of
        /// being run. The finalizer, the exit hooks and Dispose all lead to Terminate.
        /// </summary>
        private class Disposable : System.Runtime.ConstrainedExecution.CriticalFinalizerObject, IDisposable
        {
            ~Disposable()
            {
                Dispose();
            }

            internal void OnTerminate(object sender, EventArgs e)
            {
                Dispose();
            }

            public void Dispose()
            {
                Terminate();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Reference wrapper around a library job handle. Code compares Job objects by reference to
        /// tell whether a checkout's job is still the current one.
        /// </summary>
        private class Job
        {
            /// <summary>
            /// Sentinel for a job lost on server exit. It is compared by reference, so no real job
            /// object equals it even if it holds the same number.
            /// </summary>
            internal static readonly Job Null = new Job(uint.MaxValue);

            private uint value;

            internal uint Value => value;

            internal Job(uint value)
            {
                this.value = value;
            }
        }

        private class StartupCheckout : FeatureCheckout
        {
            internal StartupCheckout(LmBrickFeatureInfo info, Job job)
                : base(info, job)
            {
            }

            /// <summary>
            /// Checks in whether called from Dispose or from the finalizer; Checkin does nothing
            /// once this object is no longer the stored startup.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Checkin(this);
            }
        }

        /// <summary>
        /// Exposes a snapshot of the feature info taken at checkout. Every ICheckout property reads
        /// from that one struct copy.
        /// </summary>
        private abstract class FeatureCheckout : ICheckout
        {
            private Job job = null;
            private LmBrickFeatureInfo info;

            internal Job Job
            {
                get => this.job;
                set => this.job = value;
            }

            public string FeatureName => info.FeatureName;
            public string FeatureVersion => info.FeatureVersion;
            public string ProductName => info.ProductName;
            public string ProductVersion => info.ProductVersion;
            public bool IsDetachedLicense => info.IsDetachedLicense;
            public bool IsExpiringLicense => info.IsExpiringLicense;
            public bool IsFloatingLicense => info.IsFloatingLicense;
            public bool IsFreeLicense => info.IsFreeLicense;
            public bool IsTrialLicense => info.IsTrialLicense;
            public string ExpirationDate => info.ExpirationDate;
            public string IssueDate => info.IssueDate;
            public string StartDate => info.StartDate;
            public uint ExpirationInDays => info.ExpirationInDays;

            public event EventHandler Broken;

            protected FeatureCheckout(LmBrickFeatureInfo info, Job job)
            {
                this.info = info;
                this.job = job;
            }

            /// <summary>
            /// Finalizer path for a checkout that was never disposed, so the feature can still be
            /// checked in.
            /// </summary>
            ~FeatureCheckout()
            {
                Dispose(disposing: false);
            }

            internal void OnBroken()
            {
                Broken?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// After checking in, it drops all Broken subscribers and suppresses the finalizer.
            /// </summary>
            public void Dispose()
            {
                Dispose(disposing: true);
                this.Broken = null;
                GC.SuppressFinalize(this);
            }
            protected abstract void Dispose(bool disposing);
        }
    }
}
