/*
 * Cancels a running firmware transfer. It sets the cancel request through the shared
 * FirmwareTransferUserInterfaceHandler, asks the ATV toolkit to cancel, and then asks it to
 * restart the device application. The controls are restored and the cancel is reported either at
 * once, when the restart call fails or the device still reports running, or later through the
 * ProcessCompleted callback given to the loader.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ATV;
using SoMove.FirmwareUpdateApplication.Handlers;
using static ATV.ATVFirmwareUpdate_Interface;

namespace SoMove.FirmwareUpdateApplication.Commands
{
    /// <summary>
    /// This class derived from ICommand provides glue between Firmware Transfer Cancel Button and View Model
    /// </summary>
    public class FirmwareTransferCancelCommand : ICommand
    {
        /// <summary>
        /// The handler sets this to the inverse of the enabled state in
        /// EnableDisableCommonCommandsAndControls. While it is false, Execute does nothing.
        /// </summary>
        public bool IsTransferInProgress;
        private readonly FirmwareTransferUserInterfaceHandler _firmwareTransferUserInterfaceHandlerObj;
        private readonly ATVFirmwareUpdate_Interface _atvFirmwareUpdateToolKitInstance;
        private readonly ATVFirmwareUpdate_Interface.ProcessingComplete _processingComplete;

        public FirmwareTransferCancelCommand(FirmwareTransferUserInterfaceHandler firmwareTransferUserInterfaceHandlerObj, ATVFirmwareUpdate_Interface atvFirmwareUpdateToolKitInstance)
        {
            _firmwareTransferUserInterfaceHandlerObj = firmwareTransferUserInterfaceHandlerObj;
            _atvFirmwareUpdateToolKitInstance = atvFirmwareUpdateToolKitInstance;
            // One delegate instance for ProcessCompleted is kept for the life of the command and
            // passed to each DTM_StartLoader call.
            _processingComplete = ProcessCompleted;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Cancel transfer operation 
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        public void Execute(object parameter)
        {
            try
            {
                if (IsTransferInProgress)
                {
                    // The wait cursor stays until ConcludeInvokedAction clears it, either directly
                    // below or from the completion callback.
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

                    _firmwareTransferUserInterfaceHandlerObj.SetIsCancelledFlag(true);

                    // IsDeviceRunning is queried only when the restart call returned success,
                    // because the || short-circuits.
                    if (InvokeRequiredInterfaceCommand() != E_StatusCode.E_SUCCESS || IsDeviceRunning())
                    {
                        ConcludeInvokedAction(Properties.Resources.TransferCancelMessage);
                    }
                }
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        private void ProcessCompleted()
        {
            ConcludeInvokedAction(Properties.Resources.TransferCancelMessage);
        }

        /// <summary>
        /// The returned status comes from DTM_StartLoader, not from CancelTransfer. A failed cancel
        /// only adds a baud-rate restore before the loader starts with STARTAPPLI for the items
        /// ticked in the grid. With no toolkit instance it returns E_FAIL__Internal, so Execute
        /// concludes at once.
        /// </summary>
        private E_StatusCode InvokeRequiredInterfaceCommand()
        {
            E_StatusCode status = E_StatusCode.E_FAIL__Internal;

            if (_atvFirmwareUpdateToolKitInstance != null)
            {
                status = _atvFirmwareUpdateToolKitInstance.CancelTransfer();

                if (status != E_StatusCode.E_SUCCESS)
                {
                    _atvFirmwareUpdateToolKitInstance.RestoreSerialBaudRate();
                }

                status = _atvFirmwareUpdateToolKitInstance.DTM_StartLoader(E_Command.STARTAPPLI, _firmwareTransferUserInterfaceHandlerObj.GetUpdateItem(), null, null, null, null, null, _processingComplete);
            }

            return status;
        }

        private void ConcludeInvokedAction(string message)
        {
            try
            {
                // Re-enabling the controls also resets the progress bar and clears the handler's
                // selected package list.
                _firmwareTransferUserInterfaceHandlerObj.EnableDisableCommonCommandsAndControls(true);

                // Dispatcher.Invoke is synchronous and the dialog is modal, so the cancel flag
                // below is reset only after the user closes the message.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    _firmwareTransferUserInterfaceHandlerObj.DisplayCustomDialogueMessage(Properties.Resources.TransferResultMessageHeader, message, true);
                }));

                _firmwareTransferUserInterfaceHandlerObj.SetIsCancelledFlag(false);
            }
            catch (Exception)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private bool IsDeviceRunning()
        {
            bool result = false;

            bool isRunning;
            // A failed status query is treated as not running.
            if (_atvFirmwareUpdateToolKitInstance.CheckUpdateStatusAndVelocity(out isRunning) == E_StatusCode.E_SUCCESS)
            {
                result = isRunning;
            }

            return result;
        }
    }
}
