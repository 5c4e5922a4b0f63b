using System.Windows.Media.Imaging;
using SoMove.FirmwareUpdateApplication.Model;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    /// <summary>
    /// ViewModel of the device panel: the connected drive as read at start.
    /// </summary>
    public class DeviceInformationViewModel
    {
        private readonly DeviceInformationModel _deviceInformationModel;

        public DeviceInformationViewModel(DeviceInformationModel deviceInformationModel)
        {
            _deviceInformationModel = deviceInformationModel;
        }

        public string DeviceReference => _deviceInformationModel.DeviceReference;

        public string DeviceName => _deviceInformationModel.DeviceName;

        public string DeviceFirmwareVersion => _deviceInformationModel.DeviceFirmwareVersion;

        public BitmapImage DeviceImage => _deviceInformationModel.DeviceImage;
    }
}
