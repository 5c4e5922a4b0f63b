/*
 * Holds a connected device's identifying details for data binding and turns raw image bytes into a
 * WPF BitmapImage. Setting DeviceImageSource decodes the bytes and assigns DeviceImage, whose
 * setter raises PropertyChanged. The three string properties raise no notification, so bindings
 * see only the value present when they read it.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace SoMove.FirmwareUpdateApplication.Model {
	public class DeviceInformationModel : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		public string DeviceReference { get; set; }

		public string DeviceFirmwareVersion { get; set; }

		public string DeviceName { get; set; }

		private byte[] _deviceImageSource;

		public byte[] DeviceImageSource {
			get => this._deviceImageSource;
			set {
				this._deviceImageSource = value;
				this.DeviceImage = this.ByteArrayToImage(this.DeviceImageSource);
			}
		}

		private BitmapImage _deviceImage;

		public BitmapImage DeviceImage {
			get => this._deviceImage;
			set {
				this._deviceImage = value;
				this.OnPropertyChanged(nameof(this.DeviceImage));
			}
		}

		/// <summary>
		/// A null array yields null, so assigning null to DeviceImageSource also clears DeviceImage
		/// and notifies bindings.
		/// </summary>
		private BitmapImage ByteArrayToImage(byte[] imageData) {
			BitmapImage bitmapImage = null;

			if (imageData != null) {
				bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = new MemoryStream(imageData);
				bitmapImage.EndInit();
			}

			return bitmapImage;
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
