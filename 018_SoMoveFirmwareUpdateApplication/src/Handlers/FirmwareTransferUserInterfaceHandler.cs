using System;
using System.Collections.Generic;
using System.Linq;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.ViewModel;
using SoMove.FirmwareUpdateApplication.Views;
using static ATV.ATVFirmwareUpdate_Interface;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Visibility = System.Windows.Visibility;

namespace SoMove.FirmwareUpdateApplication.Handlers
{
    /// <summary>
    /// This class handle all firmware transfer process UI feature.
    /// </summary>
    public class FirmwareTransferUserInterfaceHandler
    {
        /// <summary>
        /// May be null. Only EnableDisableCommonCommandsAndControls checks it; the other members
        /// dereference it inside their own try blocks.
        /// </summary>
        protected readonly ProductFirmwareViewModel ProductFirmwareViewModel;
        private FlashWindowHandler _flashWindowHandlerobj;
        /// <summary>
        /// Holds one entry per Description. GetUpdateItem fills it, and every call to
        /// EnableDisableCommonCommandsAndControls with a non-null view model empties it.
        /// </summary>
        public List<TransferApplyResultModel> selectedPackageList = new List<TransferApplyResultModel>();

        public FirmwareTransferUserInterfaceHandler(ProductFirmwareViewModel productFirmwareViewModel)
        {
            ProductFirmwareViewModel = productFirmwareViewModel;
        }

        /// <summary>
        /// Enable or diable all the UI fetures depending on transfer in progress.
        /// </summary>
        /// <param name="isEnabled">To enable or diable the UI</param>
        public void EnableDisableCommonCommandsAndControls(bool isEnabled)
        {
            try
            {
                // The command flags are the inverse of isEnabled, so enabling the UI marks the
                // transfer as no longer in progress. The casts need the concrete command types:
                // any other type gives null from the as cast, and the remaining steps are skipped
                // through the catch.
                if (ProductFirmwareViewModel != null)
                {
                    (ProductFirmwareViewModel.BrowseFwPackageCommand as Commands.BrowseFwPackageFileCommand).IsTransferInProgress = !isEnabled;
                    (ProductFirmwareViewModel.FirmwareTransferCommand as Commands.FirmwareTransferCommand).IsTransferInProgress = !isEnabled;
                    (ProductFirmwareViewModel.FirmwareTransferCancelCommand as Commands.FirmwareTransferCancelCommand).IsTransferInProgress = !isEnabled;

                    ProductFirmwareViewModel.BrowseFwPackageCommand.CanExecute(isEnabled);
                    ProductFirmwareViewModel.IsFirmwareComboBoxEnabled = isEnabled;
                    ProductFirmwareViewModel.FirmwareSummaryViewModelObj.IsViewEnabled = isEnabled;

                    // The progress bar is visible only while the UI is disabled. Both directions
                    // reset the progress values and clear selectedPackageList.
                    EnableDisableAndResetProgressBar(!isEnabled);
                }
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        /// <summary>
        /// Get selected checkbox items from UI
        /// </summary>
        /// <returns>Selcted(enum E_UpdateItem ) items from UI</returns>
        public E_UpdateItem GetUpdateItem()
        {
            // Starts at the zero value. With no selected rows, or only unrecognised descriptions,
            // the zero value is returned.
            E_UpdateItem selectedItem = 0;
            try
            {
                foreach (FirmwareSummaryModel fwSummaryModel in ProductFirmwareViewModel.FirmwareSummaryViewModelObj.FirmwareDetailsDataGrid)
                {
                    if (fwSummaryModel.IsPackageSelected)
                    {
                        // This runs before the switch, so a selected row with an unrecognised
                        // description still gets a list entry (mapped to ATV340_2_ALL_PRODUCT) but
                        // adds no flag.
                        AddOrUpdatePackageSelectedCollection(fwSummaryModel);
                        // Flags accumulate across rows. For example, selecting Product and Keypad
                        // gives ATV340_2_ALL_PRODUCT | HMI_OPTION. These strings must stay in step
                        // with DescriptionEnumMapper.
                        switch (fwSummaryModel.Description)
                        {
                            case "Product":
                                ValidateAndAddItem(ref selectedItem, E_UpdateItem.ATV340_2_ALL_PRODUCT);
                                break;
                            case "Keypad":
                                ValidateAndAddItem(ref selectedItem, E_UpdateItem.HMI_OPTION);
                                break;
                            case "EthOpt":
                                ValidateAndAddItem(ref selectedItem, E_UpdateItem.ETHETHER_IP_OPTION);
                                break;
                            case "Profinet":
                                ValidateAndAddItem(ref selectedItem, E_UpdateItem.PROFINET_OPTION);
                                break;
                            case "Bacnet":
                                ValidateAndAddItem(ref selectedItem, E_UpdateItem.BACNET_OPTION);
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // do not do anything
            }

            return selectedItem;
        }

        /// <summary>
        /// Set transfer cancel.
        /// </summary>
        /// <param name="isCancelled">To cancel or not</param>
        public void SetIsCancelledFlag(bool isCancelled)
        {
            // FirmwareTransferCancelCommand sets this to true before cancelling and back to false
            // after the result dialog closes.
            try
            {
                (ProductFirmwareViewModel.FirmwareTransferCommand as Commands.FirmwareTransferCommand).IsCancelRequested = isCancelled;
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        /// <summary>
        /// Handle to flash the UI
        /// </summary>
        /// <param name="stop">To stop flashing</param>
        public void FlashWindow(bool stop)
        {
            try
            {
                // The handler is created on first use of flashWindowHandlerobj.
                flashWindowHandlerobj.Flash(stop);
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        /// <summary>
        /// Dispaly firmware transfer popup message.
        /// </summary>
        /// <param name="dialogueHeader">Popup message header</param>
        /// <param name="message">Popup message</param>
        /// <param name="showInfoIcon">Information icon needs to be shown in message</param>
        public void DisplayCustomDialogueMessage(string dialogueHeader, string message, bool showInfoIcon)
        {
            try
            {
                // Clears the wait cursor set by the cancel command; otherwise the busy cursor
                // would stay over the modal dialog.
                System.Windows.Input.Mouse.OverrideCursor = null;
                var firmwareTransferResultView = new FirmwareTransferResultView(new FirmwareTransferResultViewModel(dialogueHeader, message, true));
                // Blocks until the user closes the dialog.
                firmwareTransferResultView.ShowDialog();
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        /// <summary>
        /// Store user selected firmware Model till UI is available
        /// </summary>
        /// <param name="fwSummaryModel">Selected UI model</param>
        private void AddOrUpdatePackageSelectedCollection(FirmwareSummaryModel fwSummaryModel)
        {
            TransferApplyResultModel transferApplyResultModelData = CopyFirmwareSummaryModelToTransferApplyResultModel(fwSummaryModel);

            // A duplicate description replaces the existing entry instead of adding one, so
            // repeated GetUpdateItem calls keep one entry per description.
            if (selectedPackageList.Count(entry => entry.Description == fwSummaryModel.Description) <= 0)
            {
                // For Keypad firmware set the default value as null for IsSuccess property for transfer result to display the message appropriately
                if (transferApplyResultModelData.UpdateItem == E_UpdateItem.HMI_OPTION)
                {
                    transferApplyResultModelData.IsSuccess = null;
                }
                selectedPackageList.Add(transferApplyResultModelData);
            }
            else
            {
                // The replacement is the fresh copy as is. The null IsSuccess default for Keypad
                // applies only when the entry is first added.
                int index = 0;
                foreach (TransferApplyResultModel entry in selectedPackageList)
                {
                    if (entry.Description == fwSummaryModel.Description)
                    {
                        selectedPackageList[index] = transferApplyResultModelData;
                        break;
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Copy to UI model to Transfer model
        /// </summary>
        /// <param name="fwSummaryModel">User selected UI model</param>
        /// <returns>Transfer model </returns>
        private TransferApplyResultModel CopyFirmwareSummaryModelToTransferApplyResultModel(FirmwareSummaryModel fwSummaryModel)
        {
            // Only these three fields are set; the result fields such as IsSuccess keep their
            // defaults.
            return new TransferApplyResultModel()
            {
                Description = fwSummaryModel.Description,
                FwPackageVersion = fwSummaryModel.FirmwareVersion,

                // Explicitly mapping each description with its respective update item enum to avoid future changes
                UpdateItem = DescriptionEnumMapper(fwSummaryModel.Description),
            };
        }

        /// <summary>
        /// Map string description to enum
        /// </summary>
        /// <param name="description">Description in UI model</param>
        /// <returns>Update item</returns>
        private E_UpdateItem DescriptionEnumMapper(string description)
        {
            // Any description not listed below falls back to ATV340_2_ALL_PRODUCT.
            E_UpdateItem updateItem = E_UpdateItem.ATV340_2_ALL_PRODUCT;
            switch (description)
            {
                case "Product":
                    updateItem = E_UpdateItem.ATV340_2_ALL_PRODUCT;
                    break;
                case "Keypad":
                    updateItem = E_UpdateItem.HMI_OPTION;
                    break;
                case "EthOpt":
                    updateItem = E_UpdateItem.ETHETHER_IP_OPTION;
                    break;
                case "Profinet":
                    updateItem = E_UpdateItem.PROFINET_OPTION;
                    break;
                case "Bacnet":
                    updateItem = E_UpdateItem.BACNET_OPTION;
                    break;
            }

            return updateItem;
        }

        /// <summary>
        ///  Enable or diable the progress bar UI
        /// </summary>
        /// <param name="isVisible">To eanble or not</param>
        private void EnableDisableAndResetProgressBar(bool isVisible)
        {
            ProductFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.ProgressVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            ProductFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.CurrentStepCurrentProgress = 0;
            ProductFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.GlobalStepCurrentProgress = 0;
            ProductFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.GlobalProgressInfo = string.Empty;
            ProductFirmwareViewModel.FirmwarePackageTransferProcessBarViewModelObj.CurrentProgressStepInfo = string.Empty;
            // After transfer clear the selected package list
            selectedPackageList.Clear();
        }

        /// <summary>
        /// Validate and add upsdate check boxes
        /// </summary>
        /// <param name="item">accumulation bit mask</param>
        /// <param name="selection">newly added bitmask after validation</param>
        /// <returns>Accumulated bit mask</returns>
        private E_UpdateItem ValidateAndAddItem(ref E_UpdateItem item, E_UpdateItem selection)
        {
            // Example: item ATV340_2_ALL_PRODUCT with selection HMI_OPTION becomes
            // ATV340_2_ALL_PRODUCT | HMI_OPTION. The return value equals what is written back to
            // item.
            if (item == E_UpdateItem.NONE)
            {
                item = selection;
            }
            else
            {
                item |= selection;
            }

            return item;
        }

        public FlashWindowHandler flashWindowHandlerobj
        {
            get
            {
                // Not synchronised across threads. The window handle is read on each Flash call,
                // not here.
                if (_flashWindowHandlerobj == null)
                {
                    _flashWindowHandlerobj = new FlashWindowHandler(ProductFirmwareViewModel);
                }

                return _flashWindowHandlerobj;
            }
        }
    }
}
