/*
 * Runs the firmware update program's WPF-free logic against files in a temporary folder. Each test
 * writes a package file and opens it through the toolkit interface. It then builds the summary
 * view model, and the handlers that read the summary's rows through a view model made without its
 * constructor. The helpers DriveWithPackage, Summary and ViewModelWithoutDevicePanel feed one
 * another in that order, since each handler takes the view model and the view model takes the
 * populated summary. The history tests point FwPackageSelectionHandler at a file in the same
 * folder by reflection and call its private save directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ATV;
using SoMove.FirmwareUpdateApplication.Handlers;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.ViewModel;
using Xunit;
using static ATV.ATVFirmwareUpdate_Interface;

namespace Security.Tests
{
    /// <summary>
    /// The plain logic of the firmware update program (018) with the toolkit stand-in. WPF does
    /// not run under Mono: ProductFirmwareViewModel is made without its constructor (whose device
    /// panel holds a WPF image), so only the classes its WPF-free paths use are run.
    /// </summary>
    public class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and no two
        /// runs share package or history files; the N format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fwup-" + Guid.NewGuid().ToString("N"));

        public FirmwareUpdateTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Recursive, so the package and history files the tests write go with the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// driveVersions goes straight to the toolkit as the drive's own list in the
        /// Name=version;Name=version form, while each packageLines entry becomes one line of the
        /// package file after a leading Signature=OK line.
        /// </summary>
        private ATVFirmwareUpdate_Interface DriveWithPackage(string driveVersions, params string[] packageLines)
        {
            string package = Path.Combine(_folder, "package.fwp");
            File.WriteAllLines(package, new[] { "Signature=OK" }.Concat(packageLines));
            var toolkit = new ATVFirmwareUpdate_Interface("ATV340", driveVersions);
            // Asserting here makes a package the toolkit refuses fail the test at setup rather
            // than show up later as an empty summary.
            Assert.Equal(E_StatusCode.OK, toolkit.SelectFirmwarePackage(package));
            return toolkit;
        }

        private static FirmwareSummaryViewModel Summary(ATVFirmwareUpdate_Interface toolkit)
        {
            var summary = new FirmwareSummaryViewModel(toolkit);
            // Rows are read from FirmwareDetailsDataGrid only after this call, which builds them
            // from the toolkit's drive and package versions.
            summary.PopulateFirmwareSummaryDetails();
            return summary;
        }

        private static ProductFirmwareViewModel ViewModelWithoutDevicePanel(FirmwareSummaryViewModel summary)
        {
            // GetUninitializedObject runs no constructor and no field initialiser, so every field
            // starts null, zero or false. Only the summary is set, and any path that touches other
            // state meets those defaults.
            var viewModel = (ProductFirmwareViewModel)FormatterServices.GetUninitializedObject(typeof(ProductFirmwareViewModel));
            viewModel.FirmwareSummaryViewModelObj = summary;
            return viewModel;
        }

        /// <summary>
        /// Versions are compared as numbers part by part. 2.10 against 2.9 is a downgrade because
        /// 10 &gt; 9, whereas plain string order would put 2.10 below 2.9. The V prefix is
        /// accepted, and 5 &gt; 3 in the last part of V1.2.5 against V1.2.3 gives a downgrade.
        /// </summary>
        [Theory]
        [InlineData("2.10", "2.9", FirmwareCompatibility.Downgrade)]
        [InlineData("2.9", "2.10", FirmwareCompatibility.Upgrade)]
        [InlineData("V1.2.5", "V1.2.3", FirmwareCompatibility.Downgrade)]
        [InlineData("2.10", "2.10", FirmwareCompatibility.SameVersion)]
        public void Summary_row_compares_drive_and_package_versions_part_by_part(string driveVersion, string packageVersion, FirmwareCompatibility expected)
        {
            // Assert.Single also checks that one drive item against one package item gives exactly
            // one row.
            var row = Assert.Single(Summary(DriveWithPackage("Product=" + driveVersion, "Product=" + packageVersion)).FirmwareDetailsDataGrid);

            Assert.Equal(("Product", driveVersion, packageVersion, expected), (row.Description, row.DeviceVersion, row.FirmwareVersion, row.FwCompatibility));
            // Equal versions offer no action; an upgrade or a downgrade offers Transfer and
            // TransferAndApply combined into one flag value.
            Assert.Equal(expected == FirmwareCompatibility.SameVersion ? E_Command.NO_ACTION : E_Command.Transfer | E_Command.TransferAndApply, row.AvailableActions);
        }

        [Fact]
        public void Package_offering_only_some_items_gives_rows_and_update_items_for_those_only()
        {
            // The drive reports three items but the package carries two, so Keypad, which the
            // package lacks, must get neither a row nor an update item.
            var summary = Summary(DriveWithPackage("Product=2.9;Keypad=1.2;EthOpt=3.0", "Product=2.10", "EthOpt=3.1"));
            var handler = new FirmwareTransferUserInterfaceHandler(ViewModelWithoutDevicePanel(summary));

            // Product then EthOpt is the order of both the drive list and the package lines, so
            // this check does not tell which of the two sets the row order.
            Assert.Equal(new[] { "Product", "EthOpt" }, summary.FirmwareDetailsDataGrid.Select(row => row.Description));
            // GetUpdateItem combines one flag for each offered row into a single value.
            Assert.Equal(E_UpdateItem.ATV340_2_ALL_PRODUCT | E_UpdateItem.ETHETHER_IP_OPTION, handler.GetUpdateItem());
        }

        [Fact]
        public void Update_items_follow_the_selected_rows_and_a_keypad_result_starts_unknown()
        {
            var summary = Summary(DriveWithPackage("Product=2.9;Keypad=1.2", "Product=2.10", "Keypad=1.3"));
            var handler = new FirmwareTransferUserInterfaceHandler(ViewModelWithoutDevicePanel(summary));
            // Deselecting Product leaves only the Keypad row selected, so both the flag value and
            // the selected list shrink to that one entry.
            summary.FirmwareDetailsDataGrid.Single(row => row.Description == "Product").IsPackageSelected = false;

            // GetUpdateItem runs before selectedPackageList is read; the test relies on that call
            // filling the list as it builds the flags.
            Assert.Equal(E_UpdateItem.HMI_OPTION, handler.GetUpdateItem());
            var entry = Assert.Single(handler.selectedPackageList);
            // IsSuccess is a nullable bool that is still null before any transfer result is
            // recorded.
            Assert.Equal(("Keypad", "1.3", E_UpdateItem.HMI_OPTION, (bool?)null), (entry.Description, entry.FwPackageVersion, entry.UpdateItem, entry.IsSuccess));
        }

        [Fact]
        public void Package_history_is_saved_and_loaded_without_entries_whose_file_is_gone()
        {
            string kept = Path.Combine(_folder, "kept.fwp");
            // Only kept.fwp exists on disk; gone.fwp is recorded in the history but never created,
            // so loading has to drop it.
            File.WriteAllText(kept, "Signature=OK");
            string history = Path.Combine(_folder, "FirmwarePackageHistoryData.xml");
            var written = new FwPackageCollection();
            written.GetFwPackageInstanceData("kept.fwp", kept);
            written.GetFwPackageInstanceData("gone.fwp", Path.Combine(_folder, "gone.fwp"));
            using (var stream = File.Create(history))
            {
                // Serialising with the same XmlSerializer type gives the history file in the
                // format the handler reads.
                new XmlSerializer(typeof(FwPackageCollection)).Serialize(stream, written);
            }

            // The first handler loads and trims the list in memory and its save writes the trimmed
            // list back; a second handler then reloads from disk to show the file itself changed.
            var first = HistoryHandler(history, out var firstViewModel);
            first.LoadExistingFwPackageDetails();
            // The trimmed history reaches disk at the next save, which the WPF-bound selection
            // makes; it is called directly here.
            typeof(FwPackageSelectionHandler).GetMethod("SaveFwPackageDetails", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(first, null);
            HistoryHandler(history, out var secondViewModel).LoadExistingFwPackageDetails();

            Assert.Equal(new[] { kept }, firstViewModel.PackageList.Select(package => package.FwPackageFilePath));
            Assert.Equal(new[] { ("kept.fwp", kept) }, secondViewModel.PackageList.Select(package => (package.PackageName, package.FwPackageFilePath)));
            // Checking the raw file text proves the missing entry left the disk, not only the
            // in-memory list.
            Assert.DoesNotContain("gone.fwp", File.ReadAllText(history));
        }

        [Fact]
        public void Unreadable_package_history_is_deleted_and_starts_empty()
        {
            string history = Path.Combine(_folder, "FirmwarePackageHistoryData.xml");
            // This is well-formed XML with the wrong root element, so it fails on content rather
            // than on XML syntax.
            File.WriteAllText(history, "<NotAHistory/>");

            HistoryHandler(history, out var viewModel).LoadExistingFwPackageDetails();

            // The unreadable file is removed and the list left empty, without the load throwing to
            // the caller.
            Assert.False(File.Exists(history));
            Assert.Empty(viewModel.PackageList);
        }

        private static FwPackageSelectionHandler HistoryHandler(string historyFile, out ProductFirmwareViewModel viewModel)
        {
            // No summary is passed, because the history paths these tests call work without one.
            viewModel = ViewModelWithoutDevicePanel(null);
            var handler = new FwPackageSelectionHandler(viewModel);
            // Setting _fwPackFilePath by reflection makes the handler read and write the history
            // inside the temp folder instead of the path its constructor chose.
            typeof(FwPackageSelectionHandler).GetField("_fwPackFilePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, historyFile);
            return handler;
        }

        [Theory]
        [InlineData(E_StatusCode.PackageSignatureInvalid, "Invalid Signature")]
        [InlineData(E_StatusCode.TimedOut, "Session timedOut")]
        [InlineData(E_StatusCode.ScriptFileNotFoundFailure, "Transfer Failed - No status code found.")]
        public void Status_code_is_described_by_its_number(E_StatusCode statusCode, string expected)
        {
            // The status code is cast by number into the model's own enum, so each row checks that
            // both enums line up and that the description of the matching member comes back. The
            // third row shows a code that gets the no-status-code text.
            Assert.Equal(expected, FirmwareStatusCodeModel.GetEnumDescription((FirmwareStatusCodeModel.E_FwStatusCode)statusCode));
        }

        [Fact]
        public void Result_dialog_close_command_closes_the_dialog()
        {
            bool closed = false;
            var results = new List<TransferApplyResultModel> { new TransferApplyResultModel { Description = "Product", IsTransferSuccess = true } };
            // CloseAction is set in the initialiser after construction; the command only has to
            // invoke it for the flag to turn true.
            var viewModel = new FirmwareTransferResultViewModel("header", "message", false, results) { CloseAction = () => closed = true };

            viewModel.DialogueViewCloseCommand.Execute(null);

            Assert.True(closed);
            // Assert.Same checks that the view model keeps the caller's result list by reference
            // rather than a copy.
            Assert.Same(results, viewModel.FirmwarePackagesData);
        }
    }
}
