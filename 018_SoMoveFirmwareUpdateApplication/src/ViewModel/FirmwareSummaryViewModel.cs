/*
 * Builds the rows of a firmware summary grid by pairing each device version entry with the package
 * entry at the same position, both read through the ATV toolkit interface.
 * PopulateFirmwareSummaryDetails creates one FirmwareSummaryModel per pair. When an entry's own
 * Version is empty, the row falls back to the last child version, and each row is tagged with
 * CompareVersions' Upgrade, Downgrade or SameVersion result. Only after all rows exist does
 * UpdateActionEntries fetch the toolkit's action rules and OR every matching command into each
 * row's AvailableActions. SummaryDetailCount is read straight from the grid collection, and its
 * setter only raises a change notification.
 */
using ATV;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    /// <summary>
    /// ViewModel for Firmware Summary
    /// </summary>
    public class FirmwareSummaryViewModel : INotifyPropertyChanged
    {
        #region Member Variables
        /// <summary>
        /// Created once here, and both ClearFirmwareSummaryDetails and
        /// PopulateFirmwareSummaryDetails change this instance in place unless a new one is
        /// assigned through FirmwareDetailsDataGrid.
        /// </summary>
        private ObservableCollection<FirmwareSummaryModel> _firmwareDetailsDataGrid = new ObservableCollection<FirmwareSummaryModel>();
        private bool _isViewEnabled = true;
        /// <summary>
        /// Every read of versions and action rules goes through this toolkit, and a null instance
        /// makes PopulateFirmwareSummaryDetails return without doing anything.
        /// </summary>
        private readonly ATVFirmwareUpdate_Interface _atvFirmwareUpdateToolKitInstance;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="aTvFirmwareUpdateObj">aTvFirmwareUpdateObj</param>
        public FirmwareSummaryViewModel(ATVFirmwareUpdate_Interface aTvFirmwareUpdateObj)
        {
            _atvFirmwareUpdateToolKitInstance = aTvFirmwareUpdateObj;
            // Starts from an empty grid and raises the SummaryDetailCount notification, so a bound
            // view shows zero rows.
            ClearFirmwareSummaryDetails();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Populate the device and firmware information in the Summary in Device Firmware
        /// </summary>
        public void PopulateFirmwareSummaryDetails()
        {
            // With no toolkit the method returns without touching the grid, so any existing rows
            // stay.
            if (_atvFirmwareUpdateToolKitInstance != null)
            {
                // Any status other than E_SUCCESS empties the grid through
                // ClearFirmwareSummaryDetails.
                if (_atvFirmwareUpdateToolKitInstance.ReadVersions(out List<ATVFirmwareUpdate_Interface.VersionInfo> deviceVersionInformations,
                    out List<ATVFirmwareUpdate_Interface.VersionInfo> packageVersionInformations)
                    == ATVFirmwareUpdate_Interface.E_StatusCode.E_SUCCESS)
                {
                    // The two lists are paired by index and the loop runs over the device list's
                    // count, so the package entry at index i is compared only with the device
                    // entry at index i.
                    for (int summaryPackageCount = 0; summaryPackageCount < deviceVersionInformations.Count; summaryPackageCount++)
                    {
                        ATVFirmwareUpdate_Interface.VersionInfo deviceVersionObj = deviceVersionInformations[summaryPackageCount];
                        ATVFirmwareUpdate_Interface.VersionInfo packageVersionObj = packageVersionInformations[summaryPackageCount];
                        // A pair with a null on either side adds no row, but the loop still moves
                        // on to the next index.
                        if (deviceVersionObj != null && packageVersionObj != null)
                        {
                            // Runs for every pair even when both Version values are set, because
                            // the child versions are only used as fallbacks for an empty top-level
                            // Version.
                            ReadSubPackagesVersion(deviceVersionObj, packageVersionObj, out object objDeviceVersion, out object objPackageVersion);
                            // Example: device Version "" with a single child "1.2", and package
                            // Version "1.3", give DeviceVersion "1.2" and FirmwareVersion "1.3".
                            // CompareVersions then finds 1 = 1 and 2 < 3, so the row is Upgrade.
                            FirmwareSummaryModel summaryRow = new FirmwareSummaryModel
                            {
                                Description = string.IsNullOrEmpty(deviceVersionObj.Id) ? Resources.NullOrEmpty : deviceVersionObj.Id,
                                DeviceVersion = string.IsNullOrEmpty(deviceVersionObj.Version) ? objDeviceVersion.ToString() : deviceVersionObj.Version,
                                FirmwareVersion = string.IsNullOrEmpty(packageVersionObj.Version) ? objPackageVersion.ToString() : packageVersionObj.Version,
                                FwCompatibility =CompareVersions(string.IsNullOrEmpty(deviceVersionObj.Version) ? objDeviceVersion.ToString() : deviceVersionObj.Version,
                                                               string.IsNullOrEmpty(packageVersionObj.Version) ? objPackageVersion.ToString() : packageVersionObj.Version)
                            };
                            FirmwareDetailsDataGrid.Add(summaryRow);
                        }

                        // Runs once per index, including skipped pairs; the assigned value is
                        // ignored and only the change notification is raised.
                        SummaryDetailCount = FirmwareDetailsDataGrid.Count;
                    }

                    // Called once after every row exists, so the action lookup covers the full
                    // grid.
                    UpdateActionEntries();
                }
                else
                {
                    ClearFirmwareSummaryDetails();
                }
            }
        }

        public void ClearFirmwareSummaryDetails()
        {
            // Clears the collection in place and then notifies; because SummaryDetailCount reads
            // the count, it reports 0 afterwards.
            FirmwareDetailsDataGrid.Clear();
            SummaryDetailCount = 0;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Update actions entries with the availability of updates
        /// </summary>
        private void UpdateActionEntries()
        {
            // Each rule pairs an update item with a command, and every entry matching a row's key
            // with a command other than NO_ACTION is merged into that row.
            _atvFirmwareUpdateToolKitInstance.CheckActionRules(out List<KeyValuePair<ATVFirmwareUpdate_Interface.E_UpdateItem, ATVFirmwareUpdate_Interface.E_Command>> firmwareRuleAction);
            // With a null or empty rule list, no row's AvailableActions is changed.
            if (firmwareRuleAction != null && firmwareRuleAction.Count > 0)
            {
                foreach (FirmwareSummaryModel firmwareSummaryModel in FirmwareDetailsDataGrid)
                {
                    // Converts the row Description to an E_UpdateItem name; rules match when the
                    // enum member's ToString equals this key.
                    string actionKey = GetActionEquivalentKey(firmwareSummaryModel.Description);
                    // Starts at zero so the first matching command is taken as it is; a row with
                    // no matching rule ends with zero actions.
                    ATVFirmwareUpdate_Interface.E_Command availActions = 0;
                    // Get all the corresponding available commands
                    foreach (var actionObj in firmwareRuleAction.Where(actionObj => actionObj.Key.ToString().Equals(actionKey)
                                                                             && actionObj.Value != ATVFirmwareUpdate_Interface.E_Command.NO_ACTION))
                    {
                        // Filling the commands dynamically to get the all available actions.
                        ValidateAndUpdateActionProperty(ref availActions, actionObj.Value);
                    }

                    // Assigning the available actions to the Action property of summary model.
                    firmwareSummaryModel.AvailableActions = availActions;
                }
            }
        }

        /// <summary>
        /// Validate and update the action with the existed action
        /// </summary>
        /// <param name="item">Existed Action</param>
        /// <param name="selection">Updating actions</param>
        /// <returns>Updated Action</returns>
        private ATVFirmwareUpdate_Interface.E_Command ValidateAndUpdateActionProperty(ref ATVFirmwareUpdate_Interface.E_Command item,
                                                                                        ATVFirmwareUpdate_Interface.E_Command selection)
        {
            // Both branches give the same value as item | selection, since OR with zero leaves
            // selection unchanged. The result is written back through ref and also returned.
            if (item == 0)
            {
                item = selection;
            }
            else
            {
                // Example: item holding X and a selection of Y give X | Y, so bits already
                // collected are never cleared by later commands.
                item = item | selection;
            }
            return item;
        }

        /// <summary>
        /// Get the firmware package corresponding to the update action.
        /// </summary>
        /// <param name="firmwarePackageKey">Firmware package key</param>
        /// <returns>Update action</returns>
        private string GetActionEquivalentKey(string firmwarePackageKey)
        {
            string action = string.Empty;
            // Matching is exact and case-sensitive on the row Description, and any other
            // description returns string.Empty.
            switch (firmwarePackageKey)
            {
                case "Product": action = ATVFirmwareUpdate_Interface.E_UpdateItem.DRIVE.ToString(); break;
                case "Keypad": action = ATVFirmwareUpdate_Interface.E_UpdateItem.KEYPAD.ToString(); break;
                case "EthOpt": action = ATVFirmwareUpdate_Interface.E_UpdateItem.ETHERNET_MODULE.ToString(); break;
                case "Bacnet": action = ATVFirmwareUpdate_Interface.E_UpdateItem.BACNET.ToString(); break;
                case "Profinet": action = ATVFirmwareUpdate_Interface.E_UpdateItem.PROFINET.ToString(); break;
            }
            return action;
        }

        /// <summary>
        /// Each out value ends as the Version of the last child in its list. An entry without
        /// children leaves Resources.NullOrEmpty, which makes CompareVersions return SameVersion
        /// for that row.
        /// </summary>
        private void ReadSubPackagesVersion(ATVFirmwareUpdate_Interface.VersionInfo driveVersionObj, ATVFirmwareUpdate_Interface.VersionInfo firmwarePackageVersionObj,
            out object deviceVersion, out object packageVersion)
        {
            string versionInDrive = Resources.NullOrEmpty;
            string versionInPackage = Resources.NullOrEmpty;
            // Each child overwrites the previous value, so children "1.0" then "1.1" give "1.1".
            foreach (ATVFirmwareUpdate_Interface.VersionInfo childObj in driveVersionObj.Children)
            {
                versionInDrive = childObj.Version;
            }
            foreach (ATVFirmwareUpdate_Interface.VersionInfo versionInfoObj in firmwarePackageVersionObj.Children)
            {
                versionInPackage = versionInfoObj.Version;
            }
            deviceVersion = versionInDrive;
            packageVersion = versionInPackage;

        }

        /// <summary>
        /// Compare Drive Version and Firmware Version to set compatibility
        /// </summary>
        /// <param name="driveVersion">driveVersion</param>
        /// <param name="firmwareVersion">firmwareVersion</param>
        /// <returns>firmware compatibility</returns>
        private FirmwareCompatibility CompareVersions(string driveVersion, string firmwareVersion)
        {
            FirmwareCompatibility firmwareCompatibilityStatus = FirmwareCompatibility.SameVersion;
            // If either side equals the Resources.NullOrEmpty text, or both strings are identical,
            // the result stays SameVersion and no parsing happens.
            if (driveVersion != Resources.NullOrEmpty &&
                firmwareVersion != Resources.NullOrEmpty &&
                driveVersion != firmwareVersion)
            {
                // Each match is one run of digits, so "2.10" yields 2 first and 10 on the next
                // match, and every part compares as a whole number.
                const string pattern = @"\d+";
                // A new Regex is built on every call.
                Regex regex = new Regex(pattern);

                Match driveInfo = regex.Match(driveVersion);
                Match firmwareInfo = regex.Match(firmwareVersion);

                // A failed match has an empty Value, so TryParse fails and leaves 0; a version
                // part that is not there therefore counts as zero.
                double.TryParse(driveInfo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double driveInfoValue);
                double.TryParse(firmwareInfo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double firmwareInfoValue);

                // The next numeric part is read only while the parts so far are equal. For
                // example, "2.10" against "2.9" gives 2 = 2, then 10 > 9, so the result is
                // Downgrade.
                while (driveInfoValue == firmwareInfoValue && (driveInfo.Success || firmwareInfo.Success))
                {
                    // Once a string has no more digit runs, its match stays unsuccessful and its
                    // value reads as 0. Example: "2.1" against "2.1.3" gives 2 = 2, 1 = 1, then 0
                    // < 3, so the result is Upgrade.
                    driveInfo = driveInfo.NextMatch();
                    firmwareInfo = firmwareInfo.NextMatch();
                    double.TryParse(driveInfo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out driveInfoValue);
                    double.TryParse(firmwareInfo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out firmwareInfoValue);
                }

                // A device value above the package value means applying the package would move
                // the device down. Only a strictly greater device value gives Downgrade; equal
                // parts all through end as Upgrade because the full strings already differed.
                firmwareCompatibilityStatus = driveInfoValue > firmwareInfoValue ? FirmwareCompatibility.Downgrade : FirmwareCompatibility.Upgrade;
            }

            return firmwareCompatibilityStatus;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The setter swaps the collection without raising a change notification.
        /// </summary>
        public ObservableCollection<FirmwareSummaryModel> FirmwareDetailsDataGrid
        {
            set => _firmwareDetailsDataGrid = value;
            get => _firmwareDetailsDataGrid;
        }


        /// <summary>
        /// The getter always returns the live collection count. The setter discards the assigned
        /// value and only raises PropertyChanged, so assigning any number just refreshes bindings.
        /// </summary>
        public int SummaryDetailCount
        {
            set => OnPropertyChanged(nameof(SummaryDetailCount));
            get => FirmwareDetailsDataGrid.Count;
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsViewEnabled
        {
            set
            {
                _isViewEnabled = value;
                OnPropertyChanged(nameof(IsViewEnabled));
            }
            get => _isViewEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Property Change Notification

        /// <summary>
        /// CallerMemberName supplies the caller's property name when none is passed, and with no
        /// subscribers the null-conditional call raises nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
