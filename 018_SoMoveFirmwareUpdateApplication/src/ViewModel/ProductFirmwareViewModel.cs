/*
 * Drives the product firmware update window. It reads the drive's name and firmware version
 * through the ATV toolkit, loads known firmware packages through a FwPackageSelectionHandler, and
 * exposes lazily created commands and child view models for binding. Choosing a package passes it
 * to the selection handler; if the handler accepts it, the summary view model goes to the transfer
 * command. Closing is refused with a warning while the transfer command reports a transfer in
 * progress. The constructor stores the toolkit before SetDeviceInformation reads from it, and
 * creates the selection handler that BrowseFwPackageCommand and SelectedFirmwarePackage call into.
 */
using ATV;
using SoMove.FirmwareUpdateApplication.Commands;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.Properties;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using SoMove.FirmwareUpdateApplication.Handlers;
using ExternalApplicationModel;
using static ExternalApplicationModel.CommonCommunicationModel;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    /// <summary>
    /// Respective ViewModel class for Product Firmware Update Tool view.
    /// </summary>
    public class ProductFirmwareViewModel : INotifyPropertyChanged
    {
        #region Member Variables
        private ICommand _browseFwPackageCommand;
        private ICommand _firmwareTransferCommand;
        private ICommand _firmwareTransferCancelCommand;
        private ICommand _closeCommand;
        private ICommand _helpCommand;
        /// <summary>
        /// Set through WinodowHandle, which notifies bindings on every assignment.
        /// </summary>
        private IntPtr _windowsHandle;
        private readonly CommonCommunicationModel _firmwareUpdateCommonModelObject = null;
        private ObservableCollection<FwPackage> _packageList = null;
        private FirmwarePackageInformationViewModel _firmwarePackageInformationViewModel = null;
        private FirmwareSummaryViewModel _firmwareSummaryViewModel = null;
        private FirmwarePackageTransferProcessBarViewModel _firmwarePackageTransferProcessBarViewModel = null;

        /// <summary>
        /// This handler and the child view models below are built on the first read of their
        /// properties, each receiving this view model or the shared toolkit instance.
        /// </summary>
        private FirmwareTransferUserInterfaceHandler _firmwareTransferUserInterfaceHandler = null;
        /// <summary>
        /// Created in LoadFwPackageInformation; SelectedFirmwarePackage and BrowseFwPackageCommand
        /// both call into it.
        /// </summary>
        private FwPackageSelectionHandler _fwPackageSelectionHandler;
        private FwPackage _selectedFwPackage;
        private bool _isValidPackage = true;
        private bool _isFirmwareComboBoxEnabled = true;
        private bool _isApplyInprogress = false;
        /// <summary>
        /// Starts false, so the transfer button begins disabled while the transfer-and-apply button
        /// begins enabled.
        /// </summary>
        private bool _isTransferButtonEnabled;
        private bool _isTransferApplyButtonEnabled = true;
        #endregion
        public Action CloseAction { get; set; }
        #region Public Variables      

        /// <summary>
        /// Public field set in the constructor and passed to the child view models and the cancel
        /// command when they are first created.
        /// </summary>
        public ATVFirmwareUpdate_Interface AtvFirmwareUpdateToolKitInstance;
        /// <summary>
        /// Starts as an empty string; as a field it raises no change notification.
        /// </summary>
        public string CommandParameter = string.Empty;

        /// <summary>
        /// Starts unsignaled, so a WaitOne on it blocks until Set is called; after releasing one
        /// waiter it resets by itself.
        /// </summary>
        public AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of ViewModel class.
        /// </summary>
        /// <param name="firmwareUpdateCommonModel">Firmware update common model object with selected language information.A common model contains datas from detected drive.</param>
        /// <param name="atvFirmwareUpdateToolKitInstance">ATVFirmwareUpdate interface instance.</param>
        /// <exception cref="ArgumentNullException">If the instance of ATVFirmwareUpdate_Interface is null.</exception>
        public ProductFirmwareViewModel(CommonCommunicationModel firmwareUpdateCommonModel, ATVFirmwareUpdate_Interface atvFirmwareUpdateToolKitInstance)
        {
            // Both arguments are required, and if either is null nothing is initialised and an
            // ArgumentNullException is thrown.
            if (atvFirmwareUpdateToolKitInstance != null && firmwareUpdateCommonModel != null)
            {
                _firmwareUpdateCommonModelObject = firmwareUpdateCommonModel;
                AtvFirmwareUpdateToolKitInstance = atvFirmwareUpdateToolKitInstance;
                // Must come after the toolkit assignment because it reads the drive version and
                // name from that toolkit.
                SetDeviceInformation();
                PackageList = new ObservableCollection<FwPackage>();
                // Runs after PackageList is assigned; it creates the selection handler with this
                // view model and loads the existing package details.
                LoadFwPackageInformation();
            }
            else
            {
                throw new ArgumentNullException("AtvFirmwareUpdateInterfaceInstance Or firmwareUpdateCommonModelObject can not be null to execute FW Update Tool Application.");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Firmware transfer cancel Command
        /// </summary>
        public ICommand FirmwareTransferCancelCommand
        {
            get
            {
                // The first read also forces creation of the transfer UI handler, which is passed
                // to the cancel command together with the toolkit.
                return _firmwareTransferCancelCommand ?? (_firmwareTransferCancelCommand = new FirmwareTransferCancelCommand(FirmwareTransferUserInterfaceHandlerObj, AtvFirmwareUpdateToolKitInstance));
            }
            set { _firmwareTransferCancelCommand = value; }
        }

        public ICommand FirmwareTransferCommand
        {
            get
            {
                // Receives this view model. CloseWindow and InitiateProgressCommand cast this
                // property back to FirmwareTransferCommand, so any command assigned through the
                // setter must be of that type or the cast throws.
                return _firmwareTransferCommand ?? (_firmwareTransferCommand = new FirmwareTransferCommand(this));
            }
            set { _firmwareTransferCommand = value; }
        }
        
        /// <summary>
        /// Gets and sets the Browse firmware package file Command
        /// </summary>
        public ICommand BrowseFwPackageCommand
        {
            get
            {
                // Captures the current _fwPackageSelectionHandler, which is non-null once the
                // constructor has run LoadFwPackageInformation.
                return _browseFwPackageCommand ?? (_browseFwPackageCommand = new BrowseFwPackageFileCommand(_fwPackageSelectionHandler));
            }
            set { _browseFwPackageCommand = value; }
        }

        /// <summary>
        /// Gets and sets the Close Command
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Wraps CloseWindow so every close request goes through the in-progress check.
                return _closeCommand ?? (_closeCommand = new CloseCommand(CloseWindow));
            }
            set { _closeCommand = value; }
        }

        /// <summary>
        /// Gets and sets the Help Command
        /// </summary>
        public ICommand FirmwareHelpCommand
        {
            get
            {
                return _helpCommand ?? (_helpCommand = new FirmwareHelpCommand());
            }
            set { _helpCommand = value; }
        }

        /// <summary>
        /// Close Window only when there is no running Firmware Transfer or taking any inprogress actions on drive.
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void CloseWindow(object parameter)
        {
            // Example: with IsTransferInProgress true, the warning box is shown and CloseAction is
            // not called, so the window stays open.
            if (!((FirmwareTransferCommand)FirmwareTransferCommand).IsTransferInProgress)
            {
                // CloseAction is assigned by the hosting view and called here without a null
                // check.
                CloseAction();
            }
            else
            {
                MessageBox.Show(Resources.Close_Window_Warning, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        #endregion

        #region Methods

        private void LoadFwPackageInformation()
        {
            _fwPackageSelectionHandler = new FwPackageSelectionHandler(this);
            _fwPackageSelectionHandler.LoadExistingFwPackageDetails();
        }

        #region Initialization Functionalities

        /// <summary>
        /// Device image and reference come from the common model's detected-drive data, while
        /// firmware version and name are read from the toolkit. Those calls' return values are
        /// ignored and their out strings are used as given.
        /// </summary>
        private DeviceInformationViewModel SetDeviceInformation()
        {
            AtvFirmwareUpdateToolKitInstance.ReadDriveFirmwareVersion(out string driveVersion);
            AtvFirmwareUpdateToolKitInstance.ReadDeviceName(out string deviceName);

            DeviceInformationModel deviceInformationModel = new DeviceInformationModel
            {
                DeviceImageSource = _firmwareUpdateCommonModelObject.DeviceInformation.DeviceImage,
                DeviceReference = _firmwareUpdateCommonModelObject.DeviceInformation.DeviceReference,
                DeviceFirmwareVersion = driveVersion,
                DeviceName = deviceName
            };
            // The result is stored in DeviceInformationViewModelObj; the constructor ignores the
            // return value.
            return DeviceInformationViewModelObj = new DeviceInformationViewModel(deviceInformationModel);
        }

        /// <summary>
        /// Passes FirmwareSummaryViewModelObj, created on first read with the shared toolkit, to
        /// the transfer command's UpdateFirmwareSummaryModel.
        /// </summary>
        private void InitiateProgressCommand()
        {
            ((FirmwareTransferCommand)FirmwareTransferCommand)?.UpdateFirmwareSummaryModel(FirmwareSummaryViewModelObj);
        }

        #endregion

        #endregion
        #region Properties
        public DeviceInformationViewModel DeviceInformationViewModelObj { get; set; }

        public FirmwarePackageTransferProcessBarViewModel FirmwarePackageTransferProcessBarViewModelObj
        {
            set => _firmwarePackageTransferProcessBarViewModel = value;
            // Like the other lazy properties here, the getter creates the object on first read and
            // returns the same instance after that; the setter replaces it without notification.
            get => _firmwarePackageTransferProcessBarViewModel ?? (_firmwarePackageTransferProcessBarViewModel = new FirmwarePackageTransferProcessBarViewModel());
        }

        public FirmwareSummaryViewModel FirmwareSummaryViewModelObj
        {
            set => _firmwareSummaryViewModel = value;
            // Built with the same toolkit instance, so its version reads come from the same device
            // connection as the rest of the window.
            get => _firmwareSummaryViewModel ?? (_firmwareSummaryViewModel = new FirmwareSummaryViewModel(AtvFirmwareUpdateToolKitInstance));
        }

        /// <summary>
        /// This property is used to update the missing Require FW Packages.
        /// </summary>
        public FirmwarePackageInformationViewModel FirmwarePackageInformationViewModelObj
        {
            set { _firmwarePackageInformationViewModel = value; }

            get
            {
                return _firmwarePackageInformationViewModel ?? (_firmwarePackageInformationViewModel = new FirmwarePackageInformationViewModel(AtvFirmwareUpdateToolKitInstance));
            }
        }

        public FirmwareTransferUserInterfaceHandler FirmwareTransferUserInterfaceHandlerObj
        {
            set { _firmwareTransferUserInterfaceHandler = value; }

            get
            {
                // Receives this view model; the first read may come from building
                // FirmwareTransferCancelCommand.
                return _firmwareTransferUserInterfaceHandler ?? (_firmwareTransferUserInterfaceHandler = new FirmwareTransferUserInterfaceHandler(this));
            }
        }

        /// <summary>
        /// Gets and sets the selected firmware package details for firmware transfer.
        /// </summary>
        public FwPackage SelectedFirmwarePackage
        {
            get => _selectedFwPackage;
            set
            {
                // The value is stored before validation, so even a null or rejected selection
                // replaces the field.
                _selectedFwPackage = value;
                // Only a non-null package that the handler accepts reaches the transfer command
                // and raises the notification; otherwise bindings are not told of the change.
                if (value != null && _fwPackageSelectionHandler.SetSelectedFwPackage(_selectedFwPackage.PackageName, _selectedFwPackage.FwPackageFilePath))
                {
                    InitiateProgressCommand();
                    OnPropertyChanged(nameof(SelectedFirmwarePackage));
                }
            }
        }

        /// <summary>
        /// This property is used to update the included firmware under Firmware Package.
        /// </summary>
        public ObservableCollection<FwPackage> PackageList
        {
            // Never returns null, because a missing collection is created on read.
            get => _packageList ?? (_packageList = new ObservableCollection<FwPackage>());
            set { _packageList = value; }
        }

        /// <summary>
        /// This property is used to determine whether the Firmware Package combo box is enabled.
        /// </summary>
        public bool IsFirmwareComboBoxEnabled
        {
            get => _isFirmwareComboBoxEnabled;
            set
            {
                // Like the other flags below, this setter raises PropertyChanged on every
                // assignment, even when the value is unchanged.
                _isFirmwareComboBoxEnabled = value;
                OnPropertyChanged(nameof(IsFirmwareComboBoxEnabled));
            }
        }

        /// <summary>
        /// This property is used to determine the firmware package is valid or not.
        /// </summary>
        public bool IsValidPackage
        {
            set
            {
                _isValidPackage = value;
                OnPropertyChanged(nameof(IsValidPackage));
            }
            get => _isValidPackage;
        }

        /// <summary>
        /// This property indicates whether the firmware transfer or apply is inprogress.
        /// </summary>
        public bool IsApplyInprogress
        {
            set
            {
                _isApplyInprogress = value;
                OnPropertyChanged(nameof(IsApplyInprogress));
            }

            get => _isApplyInprogress;
        }

        public IntPtr WinodowHandle
        {
            set
            {
                _windowsHandle = value;
                OnPropertyChanged(nameof(WinodowHandle));
            }

            get => _windowsHandle;
        }

        /// <summary>
        /// This property determines whether the transfer button is enabled or disabled.
        /// </summary>
        public bool IsTransferButtonEnabled
        {
            set
            {
                _isTransferButtonEnabled = value;
                OnPropertyChanged(nameof(IsTransferButtonEnabled));
            }
            get
            {
                return _isTransferButtonEnabled;
            }
        }

        /// <summary>
        /// This property determines whether the transfer and apply button is enabled or disabled.
        /// </summary>
        public bool IsTransferApplyButtonEnabled
        {
            get => _isTransferApplyButtonEnabled;
            set
            {
                _isTransferApplyButtonEnabled = value;
                OnPropertyChanged(nameof(IsTransferApplyButtonEnabled));
            }
        }

        #endregion

        #region Property change notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed, and with no
        /// subscribers nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
