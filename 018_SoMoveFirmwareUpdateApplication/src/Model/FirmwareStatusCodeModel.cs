/*
 * Maps firmware update status codes to readable text through Description attributes read by
 * reflection. GetEnumDescription is an extension on any enum value: it finds the field named by
 * the value and returns that field's Description, so the enum below supplies one text per code.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace SoMove.FirmwareUpdateApplication.Model {
	public static class FirmwareStatusCodeModel {
		/// <summary>
		/// Values with no member, or members without a Description attribute, fall back to the
		/// fixed "no status code" text instead of their own name.
		/// </summary>
		public static string GetEnumDescription(this Enum enumValue)
		{
			// ToString on a value that matches no member gives a number, GetField then returns
			// null, and the null-conditional carries null into the pattern test, which fails.
			return enumValue.GetType()
				.GetField(enumValue.ToString())
				?.GetCustomAttribute(typeof(DescriptionAttribute)) is DescriptionAttribute attribute ? attribute.Description : "Transfer Failed - No status code found.";
		}

		/// <summary>
		/// Member order fixes the underlying values from 0 for OK upward, so inserting or
		/// reordering members changes the integer each one has.
		/// </summary>
		public enum E_FwStatusCode {
			[Description("OK")]
			OK,

			[Description("Invalid parameter")]
			InvalidParameter,

			[Description("Package not supported")]
			PackageNotSupported,

			[Description("Package Signature Missing")]
			PackageSignatureMissing,

			[Description("Invalid Signature")]
			PackageSignatureInvalid,

			[Description("Invalid Signature Developer Version")]
			PackageSignatureDEVELOPER,

			[Description("Loader Not Supported")]
			LoaderNotSupported,

			[Description("Compatibility Error")]
			CompatibilityError,

			[Description("Communication Failed")]
			DeviceCommunicationFailed,

			[Description("Not Initialized")]
			NotInitialized,

			[Description("Transfer in progress")]
			TransferAlreadyRunning,

			[Description("Internal Error")]
			InternalError,

			[Description("Device not ready")]
			DeviceNotReady,

			[Description("Invalid reply")]
			DeviceInvalidReply,

			[Description("File Transfer Error")]
			FileTransferError,

			[Description("No reply")]
			NoPingReply,

			[Description("Status unknown")]
			SecurityUnknownStatus,

			[Description("Security Disabled")]
			SecurityDisabled,

			[Description("Authentication failed")]
			AuthenticationFailed,

			[Description("Session timedOut")]
			TimedOut
		}
	}
}
