using System;

namespace Licensing.Service
{
    /// <summary>
    /// A checked-out feature license. Disposing it checks the feature back in. After Broken fires,
    /// the object is already detached and disposing it changes nothing.
    /// </summary>
    public interface ICheckout : IDisposable
    {
        string FeatureName { get; }
        string FeatureVersion { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        bool IsDetachedLicense { get; }
        bool IsExpiringLicense { get; }
        bool IsFloatingLicense { get; }
        bool IsFreeLicense { get; }
        bool IsTrialLicense { get; }

        /// <summary>
        /// Expiration date of the license.
        /// </summary>
        string ExpirationDate { get; }

        /// <summary>
        /// Issue date of the license.
        /// </summary>
        string IssueDate { get; }

        /// <summary>
        /// Start date of the license.
        /// </summary>
        string StartDate { get; }

        /// <summary>
        /// Number of days until license expiration.
        /// </summary>
        uint ExpirationInDays { get; }

        /// <summary>
        ///	Raised when the license server exits and the license is lost.
        /// </summary>
        /// <remarks>
        /// There is no Checkout object to dispose if Broken event was raised.
        /// </remarks>
        event EventHandler Broken;
    }
}
