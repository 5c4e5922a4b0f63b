using Microsoft.Win32;
using SoMove.FirmwareUpdateApplication.Model;
using System;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// Browse FW package file command class.
    /// </summary>
    public class BrowseFwPackageFileCommand : ICommand
    {
        #region Private Fields

        /// <summary>
        /// FW package selection handler
        /// </summary>
        private readonly FwPackageSelectionHandler _fwPackageSelectionHandler;

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// Is Transfer in progress
        /// </summary>
        public bool IsTransferInProgress;

        #endregion Public Fields

        #region Public Events

        /// <summary>
        /// Based on event from command manager?
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion Public Events

        #region BrowseFwPackageFileCommand constructor

        /// <summary>
        /// BrowseFwPackageFileCommand class constructor
        /// </summary>
        /// <param name="fwPackageSelectionHandler"></param>
        public BrowseFwPackageFileCommand(FwPackageSelectionHandler fwPackageSelectionHandler)
        {
            _fwPackageSelectionHandler = fwPackageSelectionHandler;
        }

        #endregion BrowseFwPackageFileCommand constructor

        #region Public Methods

        /// <summary>
        /// Can Execute
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // A non-null parameter decides alone: a bool is returned as is, any other object
            // enables the command; IsTransferInProgress is consulted only for a null parameter.
            if(parameter != null)
            {
                bool isEnableRefreshInsteadOfTransferInProgress = true;
                if(parameter is bool)
                {
                    isEnableRefreshInsteadOfTransferInProgress = (bool)parameter;
                }
                return isEnableRefreshInsteadOfTransferInProgress;
            }
            return !IsTransferInProgress;            
        }

        /// <summary>
        /// Invoked when browse command is executed.
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            try
            {
                // Single-file dialog limited to .fwp packages.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Multiselect = false,

                    DefaultExt = "*.fwp",
                    Filter = "Firmware Package (.fwp)|*.fwp",
                };

                bool? isFileSelected = openFileDialog.ShowDialog();

                // Cancelling or closing the dialog returns false or null, and nothing changes.
                if (isFileSelected == true)
                {
                    if (openFileDialog.CheckFileExists)
                    {
                        //call the fw selection handler component with file name selected.
                        _fwPackageSelectionHandler.SetSelectedFwPackage(openFileDialog.SafeFileName, openFileDialog.FileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Public Methods
    }
}
