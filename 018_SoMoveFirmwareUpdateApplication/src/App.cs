using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using ATV;
using ExternalApplicationModel;
using SoMove.FirmwareUpdateApplication.ViewModel;
using SoMove.FirmwareUpdateApplication.Views;

namespace SoMove.FirmwareUpdateApplication
{
    /// <summary>
    /// Start of the firmware update tool. The host names a file holding the detected drive and its
    /// link (CommonCommunicationModel as DataContract XML) on the command line; the tool connects
    /// the firmware toolkit to that drive and shows the main window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                MessageBox.Show("Usage: SoMove.FirmwareUpdateApplication.exe <communication model file>", "Firmware Update", MessageBoxButton.OK, MessageBoxImage.Error);
                return 2;
            }

            CommonCommunicationModel firmwareUpdateCommonModel;
            using (FileStream stream = File.OpenRead(args[0]))
            {
                firmwareUpdateCommonModel = (CommonCommunicationModel)new DataContractSerializer(typeof(CommonCommunicationModel)).ReadObject(stream);
            }

            // The toolkit serves the drive the host detected.
            var atvFirmwareUpdateToolKitInstance = new ATVFirmwareUpdate_Interface(firmwareUpdateCommonModel.DeviceInformation?.DeviceName, firmwareUpdateCommonModel.DeviceInformation?.DeviceFirmwareVersion);

            // The application exists before the view model, whose commands use its dispatcher.
            var app = new App();
            var productFirmwareViewModel = new ProductFirmwareViewModel(firmwareUpdateCommonModel, atvFirmwareUpdateToolKitInstance);
            return app.Run(new ProductFirmwareView(productFirmwareViewModel));
        }
    }
}
