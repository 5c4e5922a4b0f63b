/*
 * Holds the header, message, icon flag and optional package result list for a transfer-result
 * dialog, and closes the dialog through a lazily created command that calls CloseAction. The
 * hosting view must assign CloseAction before the close command runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using SoMove.FirmwareUpdateApplication.Commands;
using SoMove.FirmwareUpdateApplication.Model;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    public class FirmwareTransferResultViewModel
    {
        #region Member Variables

        private List<TransferApplyResultModel> _firmwarePackagesData;
        private ICommand _dialogueViewCloseCommand;
        private FirmwareCompatibility _fwPackageStatusIcon;
        #endregion

        /// <summary>
        /// Assigned by the view that hosts the dialog; ButtonCommand calls it directly without a
        /// null check.
        /// </summary>
        public Action CloseAction { get; set; }
        public FirmwareTransferResultViewModel(string firmwareResultDiagHeader, string firmwareResultDialogueMessage, 
                                               bool showInfoIcon, List<TransferApplyResultModel> lstFWPackage = null)
        {
            FirmwareResultDialogueHeader = firmwareResultDiagHeader;
            FirmwareResultDialogueMessage = firmwareResultDialogueMessage;
            ShowInfoDialogueIcon = showInfoIcon;
            // A null list leaves FirmwarePackagesData null rather than empty.
            if (lstFWPackage != null)
            {
                FirmwarePackagesData = lstFWPackage;
            }
        }

        #region Properties
        public ICommand DialogueViewCloseCommand
        {
            get
            {
                // Created on first read and reused after that; assigning through the setter
                // replaces it.
                if (_dialogueViewCloseCommand is null)
                {
                    _dialogueViewCloseCommand = new SafetyWarningMessageCommands(ButtonCommand);
                }
                    return _dialogueViewCloseCommand;
            }
            set { _dialogueViewCloseCommand = value; }
        }

        private void ButtonCommand(object parameter)
        {
            CloseAction();
        }

        public string FirmwareResultDialogueHeader { get;private set; }

        public string FirmwareResultDialogueMessage { get;private set; }

        public bool ShowInfoDialogueIcon { get; private set; }
        public List<TransferApplyResultModel> FirmwarePackagesData
        {
            get => _firmwarePackagesData;
            set => _firmwarePackagesData = value;
        }

        /// <summary>
        /// The constructor doesn't set this, so it holds the enum's default value until assigned.
        /// </summary>
        public FirmwareCompatibility FWPackageStatusIcon
        {
            get => _fwPackageStatusIcon;
            set => _fwPackageStatusIcon = value;
        }

        #endregion
    }
}
