/*
 * Outcome of transferring or applying one update item.
 */
using static ATV.ATVFirmwareUpdate_Interface;

namespace SoMove.FirmwareUpdateApplication.Model {
	public class TransferApplyResultModel {
		public string Description { get; set; }

		/// <summary>
		/// Nullable but defaulting to false, so null appears only when set explicitly.
		/// </summary>
		public bool? IsSuccess { get; set; } = false;

		public bool IsTransferSuccess { get; set; }

		public string FwPackageVersion { get; set; }

		public E_UpdateItem UpdateItem { get; set; }
	}
}
