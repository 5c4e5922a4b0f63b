/*
 * Bindable summary of a selected firmware package against the device: description, versions, the
 * actions the update interface allows, and a compatibility result. Only IsPackageSelected raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static ATV.ATVFirmwareUpdate_Interface;

namespace SoMove.FirmwareUpdateApplication.Model {
	public class FirmwareSummaryModel : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		public string Description { get; set; }
		public string DeviceVersion { get; set; }
		public string FirmwareVersion { get; set; }
		public E_Command AvailableActions { get; set; }
		private bool _isPackageSelected;

		public bool IsPackageSelected {
			get => this._isPackageSelected;
			set {
				this._isPackageSelected = value;
				this.OnPropertyChanged(nameof(this.IsPackageSelected));
			}
		}

		private FirmwareCompatibility _fwCompatibility;

		public FirmwareCompatibility FwCompatibility {
			get => this._fwCompatibility;
			// Assigning any compatibility value also sets IsPackageSelected to true, which
			// notifies bindings; nothing here sets it back to false.
			set {
				this._fwCompatibility = value;
				this.IsPackageSelected = true;
			}
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
