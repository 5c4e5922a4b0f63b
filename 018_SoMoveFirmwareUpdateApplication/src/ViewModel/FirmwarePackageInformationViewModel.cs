using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ATV;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.Properties;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    /// <summary>
    /// ViewModel of the selected package panel: what the package holds, read from the toolkit,
    /// and whether it can update the connected drive.
    /// </summary>
    public class FirmwarePackageInformationViewModel : INotifyPropertyChanged
    {
        private readonly ATVFirmwareUpdate_Interface _atvFirmwareUpdateToolKitInstance;
        private FirmwarePackageInformationModel _firmwarePackageInformation = new FirmwarePackageInformationModel();
        private string _compatibleStatus = string.Empty;

        public FirmwarePackageInformationViewModel(ATVFirmwareUpdate_Interface atvFirmwareUpdateToolKitInstance)
        {
            _atvFirmwareUpdateToolKitInstance = atvFirmwareUpdateToolKitInstance;
        }

        public FirmwarePackageInformationModel FirmwarePackageInformation
        {
            get => _firmwarePackageInformation;
            set
            {
                _firmwarePackageInformation = value;
                OnPropertyChanged(nameof(FirmwarePackageInformation));
            }
        }

        /// <summary>
        /// Resources.Update_Possible for a compatible package, Resources.Not_Compatible otherwise,
        /// empty when no package is shown.
        /// </summary>
        public string CompatibleStatus
        {
            get => _compatibleStatus;
            set
            {
                _compatibleStatus = value;
                OnPropertyChanged(nameof(CompatibleStatus));
            }
        }

        public void ClearFirmwarePackageInformation()
        {
            FirmwarePackageInformation = new FirmwarePackageInformationModel();
            CompatibleStatus = string.Empty;
        }

        /// <summary>
        /// Shows the items the selected package holds and the version of its first item.
        /// </summary>
        /// <param name="isCompatible">Whether the package can update the connected drive.</param>
        public void PopulateFirmwarePackageInformation(bool isCompatible)
        {
            _atvFirmwareUpdateToolKitInstance.ReadVersions(out _, out List<ATVFirmwareUpdate_Interface.VersionInfo> packageVersions);
            List<ATVFirmwareUpdate_Interface.VersionInfo> packageItems = packageVersions.Where(item => item != null).ToList();

            FirmwarePackageInformation = new FirmwarePackageInformationModel
            {
                VersionToDisplay = packageItems.FirstOrDefault()?.Version,
                DescriptionToDisplay = string.Join(", ", packageItems.Select(item => item.Id))
            };
            CompatibleStatus = isCompatible ? Resources.Update_Possible : Resources.Not_Compatible;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
