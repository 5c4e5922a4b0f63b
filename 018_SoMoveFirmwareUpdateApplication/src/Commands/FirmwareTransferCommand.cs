using static ATV.ATVFirmwareUpdate_Interface;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.Properties;
using SoMove.FirmwareUpdateApplication.ViewModel;
using SoMove.FirmwareUpdateApplication.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// Firmware Transfer Command class
    /// </summary>
    public class FirmwareTransferCommand : ICommand
    {
        #region Private Fields

        /// <summary>
        /// Product Firmware Page View Model reference
        /// </summary>
        private readonly ProductFirmwareViewModel _productFirmwareViewModel;

        /// <summary>
        /// Firmware Summary View Model
        /// </summary>
        private FirmwareSummaryViewModel _firmwareSummaryModel;

        /// <summary>
        /// Transfer result model
        /// </summary>
        private TransferApplyResultModel _resultModel;

        /// <summary>
        /// Firmware Safety Message model reference
        /// </summary>
        private FirmwareSafetyMessageModel _firmwareSafetyMessageModel;

        /// <summary>
        /// Command Id for Transfer command
        /// </summary>
        private const string TransferCommandId = "FirmwareTransfer";

        /// <summary>
        /// Command Id for Transfer apply command
        /// </summary>
        private const string TransferApplyCommandId = "FirmwareTransferApply";

        /// <summary>
        /// Current executed Command
        /// </summary>
        private string _currentCommand;

        /// <summary>
        /// Scheduled command currently executed
        /// </summary>
        private E_Command _currentScheduleCommand = E_Command.Transfer;

        /// <summary>
        /// Transfer command enum
        /// </summary>
        private E_Command _transferCommand = E_Command.Transfer;

        /// <summary>
        /// Firmware apply command enum
        /// </summary>
        private E_Command _transferApplyCommand = E_Command.TransferAndApply;

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// Is Transfer in progress
        /// </summary>
        public bool IsTransferInProgress;

        /// <summary>
        /// Is Cancel requested
        /// </summary>
        public bool IsCancelRequested;

        /// <summary>
        /// Is Package change requested
        /// </summary>
        public bool IsPackageChangeInProgress;

        #endregion Public Fields

        #region Public Events

        /// <summary>
        /// Based on event from command manager?
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove
            {
                // Removing any one handler also detaches this command from every package row's
                // PropertyChanged, so row edits stop re-running CanExecute until
                // UpdateFirmwareSummaryModel subscribes them again.
                CommandManager.RequerySuggested -= value;
                UnSubscribePropertyChangedEvents();
            }
        }

        #endregion Public Events

        #region Private Delegates

        /// <summary>
        /// Update transfer progress bar based on transfer script execution
        /// </summary>
        private readonly TransferProgress _commandProgress;

        /// <summary>
        /// Update script progress bar based on transfer script execution
        /// </summary>
        private readonly TransferProgress _scriptProgress;

        /// <summary>
        /// Transfer complete
        /// </summary>
        private readonly TransferComplete _scriptComplete;

        /// <summary>
        /// Script status
        /// </summary>
        private readonly TransferStatus _scriptStatus;

        /// <summary>
        /// Update message
        /// </summary>
        private readonly TransferMessage _updateMessage;

        /// <summary>
        /// Processing complete
        /// </summary>
        private readonly ProcessingComplete _processingComplete;

        #endregion Private Delegates

        #region Firmware Transfer Command Constructor

        /// <summary>
        ///  Class constructor of Firmware transfer command.
        /// </summary>
        /// <param name="productFirmwareViewModel"></param>
        public FirmwareTransferCommand(ProductFirmwareViewModel productFirmwareViewModel)
        {
            _productFirmwareViewModel = productFirmwareViewModel;

            //Update firmware model
            UpdateFirmwareSummaryModel(_productFirmwareViewModel.FirmwareSummaryViewModelObj);

            // The delegates are created once and kept in readonly fields, so every DTM_StartLoader
            // call receives the same instances and they stay referenced for the lifetime of this
            // command.
            _commandProgress = UpdateCommandProgress;
            _scriptProgress = UpdateGlobalProgress;
            _scriptComplete = UpdateCompleted;
            _scriptStatus = ScriptStatus;
            _updateMessage = UpdateMessageStatus;
            _processingComplete = ProcessCompleted;
        }

        #endregion Firmware Transfer Command Constructor

        #region Public Methods

        /// <summary>
        /// Can Execute method for Firmware Transfer Command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // Starts false, so any exception, missing model or empty selection leaves the command
            // disabled.
            bool canExecute = false;

            try
            {
                // Blocked while a run or package change is underway; Execute sets
                // IsTransferInProgress before its checks, so the command stays disabled while its
                // dialogs are open.
                if (!(IsTransferInProgress || IsPackageChangeInProgress) && _firmwareSummaryModel != null)
                {
                    if (_firmwareSummaryModel?.FirmwareDetailsDataGrid != null)
                    {
                        canExecute = _firmwareSummaryModel.FirmwareDetailsDataGrid.Any(x => x.IsPackageSelected);

                        // Side effect: each query also sets the Transfer and Transfer-and-apply
                        // button flags, which is why other methods call CanExecute just to refresh
                        // them.
                        EnableDisableTransferBasedOnActionDetails(canExecute);
                    }
                }
            }
            catch (Exception)
            {
            }

            return canExecute;
        }

        /// <summary>
        /// Method to execute Firmware Transfer
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            try
            {
                if (_productFirmwareViewModel != null)
                {
                    // Only a string command id is acted on; any other parameter leaves the command
                    // idle.
                    if (parameter is string commandIdentifier)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        // Set before the device checks and dialogs so CanExecute reports false
                        // while they run.
                        IsTransferInProgress = true;

                        // Short-circuit order: run status, then FWUP state, then the safety
                        // warning, so the user is asked to confirm only after both device checks
                        // pass.
                        if (IsActionAllowedForRunStatus(commandIdentifier) && IsActionAllowedForFwupState(commandIdentifier) && WarningDialogueFeedback(commandIdentifier))
                        {
                            _productFirmwareViewModel.CommandParameter = commandIdentifier;
                            // Must be set before InvokeRequiredInterfaceCommand, whose failure
                            // path builds the result dialog from it.
                            _currentCommand = commandIdentifier;
                            // Cleared before the loader starts so a failure message box does not
                            // show the wait cursor.
                            Mouse.OverrideCursor = null;
                            EnableDisableCommonCommandsAndControls(false);

                            //Executes the required command based on command identifier and update progress bar.
                            InvokeRequiredInterfaceCommand(commandIdentifier);
                        }
                        else
                        {
                            // A refused or declined run releases the flag so the command can be
                            // tried again.
                            IsTransferInProgress = false;
                        }

                        Mouse.OverrideCursor = null;
                    }
                }
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;
                IsTransferInProgress = false;
            }
        }

        /// <summary>
        /// Global Progress Bar control
        /// </summary>
        /// <param name="currentStep"></param>
        /// <param name="totalSteps"></param>
        private void UpdateGlobalProgress(int currentStep, int totalSteps)
        {
            try
            {
                // Example: step 3 of 8 gives 37.5, shown as 38; step 1 of 8 gives 12.5, shown as
                // 12, since Math.Round rounds halves to even.
                double currentProgress = StepsToPercentage(currentStep, totalSteps);

                GlobalProgressBarControlInvoker(currentProgress, string.Format(Resources.GlobalProgressHeader, currentProgress));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Current Progress Bar Control
        /// </summary>
        /// <param name="currentStep"></param>
        /// <param name="totalSteps"></param>
        private void UpdateCommandProgress(int currentStep, int totalSteps)
        {
            try
            {
                double currentProgress = StepsToPercentage(currentStep, totalSteps);
                CurrentProgressBarControlInvoker(currentProgress, string.Format(Resources.CurrentProgressStepHeader, currentProgress));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to provide overall status of an operation (apply or transfer) , include all selected packages. 
        /// </summary>
        /// <param name="isSucceeded"></param>
        private void UpdateCompleted(bool isSucceeded)
        {
            // Writes into the entry ScriptStatus last selected; if none matched, _resultModel is
            // null, the catch swallows the error and nothing is recorded.
            try
            {
                //for transfer action IsTransferSuccess result value is updated from here
                if (_currentScheduleCommand == _transferCommand)
                {
                    _resultModel.IsTransferSuccess = isSucceeded;
                }
                //for apply action IsSuccess result value is updated from here
                else if (_currentScheduleCommand == E_Command.Apply)
                {
                    // For Apply, the Product item's IsSuccess is left untouched here, so it keeps
                    // whatever value it already had.
                    if (_resultModel.UpdateItem != E_UpdateItem.Product)
                    {
                        _resultModel.IsSuccess = isSucceeded;
                    }
                }
                else if (_currentScheduleCommand == _transferApplyCommand)
                {
                    // A combined run records the same outcome as both transfer and apply result.
                    // Any other scheduled command, such as RunBackup, records nothing.
                    _resultModel.IsSuccess = _resultModel.IsTransferSuccess = isSucceeded;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to update every selected packages status. Ex: which package installing in device now
        /// </summary>
        /// <param name="scheduledCommand"></param>
        /// <param name="scheduledItem"></param>
        private void ScriptStatus(E_Command scheduledCommand, E_UpdateItem scheduledItem)
        {
            try
            {
                // This must arrive before UpdateCompleted for the same item, because
                // UpdateCompleted writes into the entry chosen here.
                _currentScheduleCommand = scheduledCommand;
                _productFirmwareViewModel.IsApplyInprogress = (scheduledCommand == E_Command.Apply);

                // Takes the first selected entry with a matching UpdateItem; later duplicates are
                // never updated, and no match gives null.
                _resultModel = _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.selectedPackageList.FirstOrDefault(item => item.UpdateItem == scheduledItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Message status update from the firmware script.
        /// </summary>
        /// <param name="status"></param>
        private void UpdateMessageStatus(string status)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Process is completed
        /// </summary>
        private void ProcessCompleted()
        {
            try
            {
                // After a cancel request no result dialog is shown and the common controls are not
                // re-enabled here.
                if (!IsCancelRequested)
                {
                    // Queued on the application dispatcher because the dialogs and control states
                    // below are WPF objects; BeginInvoke returns at once, so the caller does not
                    // wait on the modal dialogs.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        NotifyUserOnInvokedCommandResult();
                        EnableDisableCommonCommandsAndControls(true);
                    }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to update Firmware Details Data grid model
        /// </summary>
        /// <param name="fwSummaryModel"></param>
        public void UpdateFirmwareSummaryModel(FirmwareSummaryViewModel fwSummaryModel)
        {
            try
            {
                _firmwareSummaryModel = fwSummaryModel;
                // Runs after the field is replaced, so it detaches from the new grid's rows;
                // passing the same grid again therefore never leaves a row with two handlers.
                UnSubscribePropertyChangedEvents();

                // Each row's PropertyChanged re-runs CanExecute, so selecting or clearing a
                // package updates the buttons.
                if (_firmwareSummaryModel?.FirmwareDetailsDataGrid != null)
                {
                    foreach (FirmwareSummaryModel item in _firmwareSummaryModel.FirmwareDetailsDataGrid)
                    {
                        item.PropertyChanged += ModelData_PropertyChanged;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks configured product models for skipping the Run Status and motor velocity check.
        /// Devices can specify multiple models to be skipped by comma-separating the values.
        /// A model can be defined partially, and the corresponding skipping condition will be applicable to any device matches the same.
        /// Example Model: VW3A3601, ATV630, ATV630W.
        /// </summary>
        /// <returns></returns>
        private bool IsRunStatusCheckUnsupported()
        {
            // The setting is a comma-separated list of case-insensitive prefixes matched against
            // the device reference; empty or blank means no device skips the check.
            var unsupportedModels = Settings.Default.CheckUpdateStatusAndVelocityUnsupportedModels;

            if (string.IsNullOrWhiteSpace(unsupportedModels))
            {
                return false;
            }

            // A missing device reference becomes an empty string, which only an empty entry
            // matches.
            var deviceRef = _productFirmwareViewModel?.DeviceInformationViewModelObj?.DeviceReference ?? string.Empty;
            _ = _productFirmwareViewModel?.DeviceInformationViewModelObj?.DeviceName ?? string.Empty;

            // Example: "VW3A, ATV630" matches reference "ATV630U07M3". Entries are trimmed, so an
            // empty entry, as from a trailing comma, matches every reference.
            return Array.Exists(unsupportedModels.Split(','), model => deviceRef.StartsWith(model.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checks Run Status to validate if transfer/transferapply is allowed
        /// </summary>
        /// <param name="executedCommand"></param>
        /// <returns></returns>
        private bool IsActionAllowedForRunStatus(string executedCommand)
        {
            // Only Transfer-and-apply is checked; a plain transfer and a null id always pass.
            bool isActionAllowed = true;

            if (executedCommand != null)
            {
                if (executedCommand == TransferApplyCommandId)
                {
                    // Configured models skip the device query entirely.
                    if (IsRunStatusCheckUnsupported())
                    {
                        return true;
                    }

                    // A Success status with the velocity flag set blocks the run with a warning.
                    var statusCode = _productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.CheckUpdateStatusAndVelocity(out var isMotorVelocityReachable);

                    if (statusCode == E_StatusCode.Success)
                    {
                        if (isMotorVelocityReachable)
                        {
                            _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.DisplayCustomDialogueMessage(Resources.Warning, string.Format(Resources.WarningMessage_FWUP_State, Resources.Firmware_Update_Transfer_Apply, "{0}"), true);
                            isActionAllowed = !isMotorVelocityReachable;
                        }
                    }
                    else
                    {
                        // Any other status blocks the run and shows its description, found by
                        // casting the code to E_FwStatusCode by number.
                        _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.DisplayCustomDialogueMessage(Resources.TransferApplyResultMessageHeader, FirmwareStatusCodeModel.GetEnumDescription((FirmwareStatusCodeModel.E_FwStatusCode)statusCode), true);
                        isActionAllowed = false;
                    }
                }
            }
            return isActionAllowed;
        }

        /// <summary>
        /// Checks Fwup state to validate if transfer/transferapply is allowed
        /// </summary>
        /// <param name="executedCommand"></param>
        /// <returns></returns>
        private bool IsActionAllowedForFwupState(string executedCommand)
        {
            // Runs for both commands: a drive already in FWUP state, or one whose state cannot be
            // read, blocks the run.
            bool isActionAllowed = true;

            E_HMIS hmis = default;
            var statusCode = _productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.CheckHMIS(ref hmis);

            if (statusCode == E_StatusCode.Success)
            {
                if (hmis == E_HMIS.FWUP)
                {
                    isActionAllowed = false;
                    // The dialog text names the action being refused, chosen from the command id.
                    _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.DisplayCustomDialogueMessage(Resources.Warning, string.Format(Resources.WarningMessage_FWUP_State, executedCommand == TransferApplyCommandId ? Resources.Firmware_Update_Transfer_Apply : Resources.Firmware_Update_Transfer, "{0}"), true);
                }
            }
            else
            {
                isActionAllowed = false;
                _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.DisplayCustomDialogueMessage(executedCommand == TransferApplyCommandId ? Resources.TransferApplyResultMessageHeader : Resources.TransferResultMessageHeader, FirmwareStatusCodeModel.GetEnumDescription((FirmwareStatusCodeModel.E_FwStatusCode)statusCode), true);
            }

            return isActionAllowed;
        }

        /// <summary>
        /// Method to enable/disable Firmware Transfer and Transfer apply commands
        /// </summary>
        /// <param name="isAnyPackageSelected"></param>
        private void EnableDisableTransferBasedOnActionDetails(bool isAnyPackageSelected)
        {
            // With nothing selected the button flags are left as they were.
            if (isAnyPackageSelected)
            {
                if (_productFirmwareViewModel?.FirmwareSummaryViewModelObj?.FirmwareDetailsDataGrid != null && _productFirmwareViewModel?.FirmwareSummaryViewModelObj?.FirmwareDetailsDataGrid?.Count() > 0)
                {

                    // Counts every row in the grid, selected or not; one row offering
                    // TransferAndApply disables plain Transfer.
                    if (_productFirmwareViewModel.FirmwareSummaryViewModelObj.FirmwareDetailsDataGrid.Count(x => x.AvailableActions == _transferApplyCommand) > 0)
                    {
                        _productFirmwareViewModel.IsTransferButtonEnabled = false;
                        _productFirmwareViewModel.IsTransferApplyButtonEnabled = true;
                    }
                    else
                    {
                        _productFirmwareViewModel.IsTransferButtonEnabled = true;
                        _productFirmwareViewModel.IsTransferApplyButtonEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns True if user selects yes for warning dialogue
        /// </summary>
        /// <param name="commandId"></param>
        /// <returns></returns>
        private bool WarningDialogueFeedback(string commandId)
        {
            // Cleared so the modal warning does not inherit Execute's wait cursor.
            Mouse.OverrideCursor = null;

            // Plain Transfer shows warning one; any other id shows warning two.
            SafetyWarningType safetyWarningType = commandId == TransferCommandId ? SafetyWarningType.SafetyWarningMessageOne : SafetyWarningType.SafetyWarningMessageTwo;

            return SafetyWarningDialogue(safetyWarningType);
        }

        /// <summary>
        /// Notify user when any command executed(apply/transfer/run backup)
        /// </summary>
        private void NotifyUserOnInvokedCommandResult()
        {
            // Copied so the result dialog works on a snapshot of the selected packages.
            List<TransferApplyResultModel> operationResultCollection = new List<TransferApplyResultModel>(_productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.selectedPackageList);

            string diagMessage = string.Empty;
            string diagHeader = string.Empty;

            //Get result informations from List
            if (_currentCommand.Equals(TransferCommandId))
            {
                // All returns true on an empty list, so a run with no entries reports success.
                diagMessage = operationResultCollection.All(item => item.IsTransferSuccess) ? Resources.TransferSuccessMessage : Resources.TransferFailMessage;
                diagHeader = Resources.TransferResultMessageHeader;
                // Nulling the list drops the per-package table from the transfer result and keeps
                // DisplayCustomMessageBox from offering a backup.
                operationResultCollection = null;
            }
            else if (_currentCommand.Equals(TransferApplyCommandId))
            {
                // IsSuccess must be true for every entry; null counts as failed.
                bool isApplyCommandSuccess = !operationResultCollection.Any(item => item.IsSuccess == false || item.IsSuccess == null);
                
                // Any failed transfer gives the transfer failure message; otherwise a full apply
                // success or a partial failure message.
                diagMessage = !operationResultCollection.Any(item => item.IsTransferSuccess == false) ?
                                       (isApplyCommandSuccess ? Resources.TransferApplySuccessMessage : Resources.TransferApplyPartialFailMessage) : Resources.TransferFailMessage;
                diagHeader = Resources.TransferApplyResultMessageHeader;
            }

            // For any other command both texts stay empty.
            DisplayCustomMessageBox(diagMessage, diagHeader, operationResultCollection);
        }

        /// <summary>
        /// Show result messagebox with information about any command executed.
        /// </summary>
        /// <param name="diagMessage"></param>
        /// <param name="diagHeader"></param>
        /// <param name="operationResultCollection"></param>
        private void DisplayCustomMessageBox(string diagMessage, string diagHeader, List<TransferApplyResultModel> operationResultCollection = null)
        {
            // Built before the backup prompt, so the result dialog shows the apply results as they
            // were before any backup.
            var firmwareTransferResultViewModel = new FirmwareTransferResultViewModel(diagHeader, diagMessage, _currentCommand.Equals(TransferCommandId), operationResultCollection);

            // A backup is offered only after Transfer-and-apply, when the loader is idle and at
            // least one package applied successfully, and only if the user accepts warning three.
            if (operationResultCollection != null && _currentCommand.Equals(TransferApplyCommandId) && !_productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.IsScriptRunning)
            {
                if (operationResultCollection.Any(item => item.IsSuccess == true))
                {
                    if (SafetyWarningDialogue(SafetyWarningType.SafetyWarningMessageThree))
                    {
                        // The backup runs with no callbacks, so its progress and completion are
                        // not reported through this command.
                        _productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.DTM_StartLoader(E_Command.RunBackup, _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.GetUpdateItem(), null,
                    null, null, null, null, null);
                    }
                }
            }
            // The result dialog opens only after the backup prompt has been answered.
            FirmwareResultDialogue(firmwareTransferResultViewModel);
        }

        /// <summary>
        /// Unsubscribing property changed events
        /// </summary>
        private void UnSubscribePropertyChangedEvents()
        {
            foreach (FirmwareSummaryModel item in _firmwareSummaryModel.FirmwareDetailsDataGrid)
            {
                item.PropertyChanged -= ModelData_PropertyChanged;
            }
        }

        /// <summary>
        /// Enable/disable firmware settings page common commands and controls
        /// </summary>
        /// <param name="isEnabled"></param>
        private void EnableDisableCommonCommandsAndControls(bool isEnabled)
        {
            _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.EnableDisableCommonCommandsAndControls(isEnabled);
            // The argument is ignored; the call refreshes the Transfer button flags as a side
            // effect.
            CanExecute(isEnabled);
        }

        /// <summary>
        /// Updates the global progress bar visibility, current progress value and progress info.
        /// </summary>
        /// <param name="progressValue"></param>
        /// <param name="progressInfo"></param>
        private void GlobalProgressBarControlInvoker(double? progressValue, string progressInfo)
        {
            // A null value leaves the bar where it is but still replaces the info text.
            if (progressValue.HasValue)
            {
                _productFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.GlobalStepCurrentProgress = progressValue.Value;
            }
            _productFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.GlobalProgressInfo = progressInfo;
        }

        /// <summary>
        /// Updates the current progress bar value and progress info.
        /// </summary>
        /// <param name="progressValue"></param>
        /// <param name="progressInfo"></param>
        private void CurrentProgressBarControlInvoker(double? progressValue, string progressInfo)
        {
            if (progressValue.HasValue)
            {
                _productFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.CurrentStepCurrentProgress = progressValue.Value;
            }
            _productFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.CurrentProgressStepInfo = progressInfo;
        }

        /// <summary>
        /// Invoke the required interface method
        /// </summary>
        /// <param name="commandInvokerId"></param>
        private E_StatusCode InvokeRequiredInterfaceCommand(string commandInvokerId)
        {
            // Returned unchanged when no toolkit instance exists, and nothing is shown in that
            // case.
            E_StatusCode statusCode = E_StatusCode.ScriptFileNotFoundFailure;

            if (_productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance != null)
            {
                // Any id other than TransferCommandId starts TransferAndApply.
                E_Command scheduledCommand = commandInvokerId.Equals(TransferCommandId) ? _transferCommand : _transferApplyCommand;

                //Call to Interface method
                statusCode = _productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.DTM_StartLoader(scheduledCommand,
                               _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.GetUpdateItem(), _commandProgress, _scriptProgress, _scriptComplete, _scriptStatus, _updateMessage, _processingComplete);

                // On a successful start both bars reset to zero; later values come through the
                // callbacks.
                if (statusCode == E_StatusCode.Success)
                {
                    CurrentProgressBarControlInvoker(0, string.Empty);
                    GlobalProgressBarControlInvoker(0, string.Empty);
                }
                else
                {
                    // On failure the bars keep their position, the status name is shown under the
                    // transfer header, and the controls disabled by Execute are enabled again.
                    CurrentProgressBarControlInvoker(null, string.Empty);
                    GlobalProgressBarControlInvoker(null, string.Empty);
                    DisplayCustomMessageBox(statusCode.ToString(), Resources.TransferResultMessageHeader);
                    EnableDisableCommonCommandsAndControls(true);
                }
            }

            return statusCode;
        }

        /// <summary>
        /// Dialogue for safety warning to accept and proceed transfer operation.
        /// </summary>
        /// <param name="warningType"></param>
        /// <returns></returns>
        private bool SafetyWarningDialogue(SafetyWarningType warningType)
        {
            HighlightWindowOnTaskbar(false);

            _firmwareSafetyMessageModel = new FirmwareSafetyMessageModel(warningType);

            FirmwareSafetyMessageViewModel firmwareSafetyMessageViewModel = new FirmwareSafetyMessageViewModel(_firmwareSafetyMessageModel);

            SafetyWarningView safetyWarningView = new SafetyWarningView(firmwareSafetyMessageViewModel);
            // ShowDialog blocks until the warning closes; the answer is read from the view model
            // afterwards.
            safetyWarningView.ShowDialog();

            HighlightWindowOnTaskbar(true);

            return firmwareSafetyMessageViewModel.SafetyMessageDialogueResult;
        }

        /// <summary>
        /// Dialogue for result messages to display at the end of any executed command
        /// </summary>
        /// <param name="firmwareTransferResultViewModel"></param>
        private void FirmwareResultDialogue(FirmwareTransferResultViewModel firmwareTransferResultViewModel)
        {
            HighlightWindowOnTaskbar(false);

            FirmwareTransferResultView firmwareTransferResultView = new FirmwareTransferResultView(firmwareTransferResultViewModel);
            firmwareTransferResultView.ShowDialog();

            HighlightWindowOnTaskbar(true);
        }

        /// <summary>
        /// Flash and blink maintool window for safety message and result messages
        /// </summary>
        /// <param name="isFlashwindow"></param>
        private void HighlightWindowOnTaskbar(bool isFlashwindow)
        {
            _productFirmwareViewModel.FirmwareTransferUserInterfaceHandlerObj.FlashWindow(isFlashwindow);
        }

        /// <summary>
        /// Method to convert steps value to percentage value
        /// </summary>
        /// <param name="currentStep"></param>
        /// <param name="totalSteps"></param>
        /// <returns></returns>
        private double StepsToPercentage(double currentStep, double totalSteps)
        {
            double percentageValue = 0;

            // Zero total steps gives 0 instead of dividing by zero. Doubles avoid integer
            // truncation, e.g. 1 of 3 gives 33.33, shown as 33.
            if (totalSteps != 0)
            {
                percentageValue = Math.Round(((currentStep / totalSteps) * 100));
            }
            return percentageValue;
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Rechceck of you can execute command when firmware details property changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModelData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any row property change, not only selection, re-runs CanExecute and so refreshes the
            // button flags.
            CanExecute(null);
        }

        #endregion Private Methods
    }
}
