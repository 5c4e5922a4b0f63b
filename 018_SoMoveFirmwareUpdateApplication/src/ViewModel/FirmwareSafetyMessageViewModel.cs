using System;
using System.Windows.Input;
using SoMove.FirmwareUpdateApplication.Commands;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.Properties;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    /// <summary>
    /// ViewModel of the safety warning dialog. SafetyMessageDialogueResult is true only after the
    /// user accepted the warning.
    /// </summary>
    public class FirmwareSafetyMessageViewModel
    {
        private readonly FirmwareSafetyMessageModel _firmwareSafetyMessageModel;

        public FirmwareSafetyMessageViewModel(FirmwareSafetyMessageModel firmwareSafetyMessageModel)
        {
            _firmwareSafetyMessageModel = firmwareSafetyMessageModel;
            AcceptCommand = new SafetyWarningMessageCommands(parameter => CloseDialogue(true));
            DeclineCommand = new SafetyWarningMessageCommands(parameter => CloseDialogue(false));
        }

        /// <summary>
        /// Set by the view; the accept and decline commands call it.
        /// </summary>
        public Action CloseAction { get; set; }

        public string SafetyMessage => _firmwareSafetyMessageModel.SafetyMessage;

        /// <summary>
        /// The backup offer may be put off; the other warnings cancel the action.
        /// </summary>
        public string DeclineButtonText => _firmwareSafetyMessageModel.WarningType == SafetyWarningType.SafetyWarningMessageThree ? Resources.DoItLater_Label : Resources.Firmware_Update_Abort;

        public bool SafetyMessageDialogueResult { get; private set; }

        public ICommand AcceptCommand { get; }

        public ICommand DeclineCommand { get; }

        private void CloseDialogue(bool isAccepted)
        {
            SafetyMessageDialogueResult = isAccepted;
            CloseAction?.Invoke();
        }
    }
}
