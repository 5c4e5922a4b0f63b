/*
 * Applies a chosen firmware package to the product view model and keeps a per-user XML history of
 * packages that proved compatible. SetSelectedFwPackage asks the update toolkit to select the file
 * and check action rules, then either fills the package information and summary views or clears
 * them and reports the problem. LoadExistingFwPackageDetails must run first, since it alone
 * creates the in-memory collection that PopulateSummaryAndPackageInformation adds to and
 * SaveFwPackageDetails writes back. Each save also copies new entries into the view model's
 * PackageList.
 */
using static ATV.ATVFirmwareUpdate_Interface;
using SoMove.FirmwareUpdateApplication.Commands;
using SoMove.FirmwareUpdateApplication.Model;
using SoMove.FirmwareUpdateApplication.Properties;
using SoMove.FirmwareUpdateApplication.ViewModel;
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

namespace SoMove.FirmwareUpdateApplication.Model {
	public class FwPackageSelectionHandler {
		/// <summary>
		/// Stays null until LoadExistingFwPackageDetails assigns it, or if deserialization yields
		/// no collection; the null-conditional calls then skip history updates.
		/// </summary>
		private FwPackageCollection _fwPackageCollection;
		private readonly string _fwPackFilePath;
		private readonly ProductFirmwareViewModel _productFirmwareViewModel;

		public FwPackageSelectionHandler(ProductFirmwareViewModel productFirmwareVm)
		{
			this._productFirmwareViewModel = productFirmwareVm;
			// The history file sits one folder above the per-user data folder; with no parent the
			// path stays null.
			DirectoryInfo parentDirectory = new DirectoryInfo(Application.LocalUserAppDataPath).Parent;
			if (parentDirectory != null) {
				this._fwPackFilePath = parentDirectory.FullName + "\\FirmwarePackageHistoryData.xml";
			}
		}

		public bool SetSelectedFwPackage(string packageName, string packageFilePath)
		{
			var firmwareStatusCodeStatus = false;

			try {
				// Both the wait cursor and IsPackageChangeInProgress are reset in finally, so an
				// exception from the toolkit or a dialog cannot leave them set.
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				((FirmwareTransferCommand)this._productFirmwareViewModel.FirmwareTransferCommand).IsPackageChangeInProgress = true;

				// An empty name or path does nothing and returns false.
				if (!string.IsNullOrEmpty(packageName) && !string.IsNullOrEmpty(packageFilePath)) {
					var selectFwPack = this._productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.SelectFirmwarePackage(packageFilePath);

					var checkActionRulesStatus = this._productFirmwareViewModel.AtvFirmwareUpdateToolKitInstance.CheckActionRules(out _);

					// Trace: select OK or developer signature with rules not PackageNotSupported
					// populates the views; select OK with rules PackageNotSupported reaches the
					// third branch; a missing or invalid signature shows a security error whatever
					// the rules say; any other select code shows the generic error unless the
					// rules report PackageNotSupported.
					if (checkActionRulesStatus != E_StatusCode.PackageNotSupported
						&& (selectFwPack == E_StatusCode.OK || selectFwPack == E_StatusCode.PackageSignatureDEVELOPER)) {
						firmwareStatusCodeStatus = this.PopulateSummaryAndPackageInformation(packageName, packageFilePath);
					} else if (selectFwPack == E_StatusCode.PackageSignatureMissing || selectFwPack == E_StatusCode.PackageSignatureInvalid) {
						this.ClearSummaryAndPackageInformation();
						this._productFirmwareViewModel.FirmwarePackageInformationViewModelObj.PopulateFirmwarePackageInformation(checkActionRulesStatus != E_StatusCode.PackageNotSupported);
						MessageBox.Show(selectFwPack == E_StatusCode.PackageSignatureMissing ? Resources.FirmwareSecurityFileMissing : Resources.FirmwareSecurityFileCorrupted,
							Resources.InValid_Firmware_PackageFile_Title,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					} else if (checkActionRulesStatus == E_StatusCode.PackageNotSupported) {
						// An unsupported package clears the views without a message box.
						this.ClearSummaryAndPackageInformation();
						this._productFirmwareViewModel.FirmwarePackageInformationViewModelObj.PopulateFirmwarePackageInformation(false);
					} else {
						MessageBox.Show(Resources.InValid_Firmware_PackageFile, Resources.InValid_Firmware_PackageFile_Title,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						this.ClearSummaryAndPackageInformation();
					}
				}
			} catch (Exception) {
				// ignored
			} finally {
				((FirmwareTransferCommand)this._productFirmwareViewModel.FirmwareTransferCommand).IsPackageChangeInProgress = false;
				Mouse.OverrideCursor = null;
			}

			return firmwareStatusCodeStatus;
		}

		/// <summary>
		/// Reads the history with DTD processing prohibited and no resolver, prunes entries whose
		/// files are gone, and adds the rest to PackageList.
		/// </summary>
		public void LoadExistingFwPackageDetails()
		{
			try {
				if (File.Exists(this._fwPackFilePath)) {
					using (Stream stream = File.Open(this._fwPackFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(FwPackageCollection));
						this._fwPackageCollection = xmlSerializer.Deserialize(reader) as FwPackageCollection;

						if (this._fwPackageCollection != null) {
							this._fwPackageCollection.RemoveInValidFwPackageEntries();
							this.UpdateViewPackageList();
						}
					}
				} else {
					this._fwPackageCollection = new FwPackageCollection();
				}
			} catch (InvalidOperationException) {
				// A file the serializer cannot read raises InvalidOperationException; it is
				// deleted and an empty history starts. Other exceptions are swallowed, leaving the
				// collection unchanged.
				File.Delete(this._fwPackFilePath);
				this._fwPackageCollection = new FwPackageCollection();
			} catch (Exception) {
				// ignored
			}
		}

		private void ClearSummaryAndPackageInformation()
		{
			this._productFirmwareViewModel.FirmwarePackageInformationViewModelObj.ClearFirmwarePackageInformation();
			this._productFirmwareViewModel.FirmwareSummaryViewModelObj.ClearFirmwareSummaryDetails();
			this._productFirmwareViewModel.SelectedFirmwarePackage = null;
			this._productFirmwareViewModel.IsValidPackage = false;
		}

		/// <summary>
		/// Success depends on CompatibleStatus equalling Update_Possible after the information view
		/// is repopulated.
		/// </summary>
		private bool PopulateSummaryAndPackageInformation(string packageName, string packageFilePath)
		{
			var firmwareStatusCodeStatus = false;
			this._productFirmwareViewModel.FirmwarePackageInformationViewModelObj.ClearFirmwarePackageInformation();
			this._productFirmwareViewModel.FirmwarePackageInformationViewModelObj.PopulateFirmwarePackageInformation(true);

			if (this._productFirmwareViewModel.FirmwarePackageInformationViewModelObj.CompatibleStatus.Equals(Resources.Update_Possible)
				&& !string.IsNullOrEmpty(packageName) && !string.IsNullOrEmpty(packageFilePath)) {
				firmwareStatusCodeStatus = true;

				var addPackageDetailsToList = this._fwPackageCollection?.GetFwPackageInstanceData(packageName, packageFilePath);
				// Because GetFwPackageInstanceData returns the stored instance for a known path,
				// reselecting the current package skips the save; only a change to another entry
				// writes the history.
				if (this._productFirmwareViewModel.SelectedFirmwarePackage != addPackageDetailsToList) {
					this.SaveFwPackageDetails();
					this._productFirmwareViewModel.SelectedFirmwarePackage = addPackageDetailsToList;
				}

				this._productFirmwareViewModel.FirmwareSummaryViewModelObj.ClearFirmwareSummaryDetails();
				this._productFirmwareViewModel.FirmwareSummaryViewModelObj.PopulateFirmwareSummaryDetails();
				this._productFirmwareViewModel.IsValidPackage = true;
			} else {
				this._productFirmwareViewModel.IsValidPackage = false;
				this._productFirmwareViewModel.FirmwareSummaryViewModelObj.ClearFirmwareSummaryDetails();
			}

			return firmwareStatusCodeStatus;
		}

		/// <summary>
		/// FwPackage overrides no equality, so Contains compares references and each instance is
		/// added once.
		/// </summary>
		private void UpdateViewPackageList()
		{
			foreach (FwPackage fwPackage in this._fwPackageCollection.FwPackages) {
				if (!this._productFirmwareViewModel.PackageList.Contains(fwPackage)) {
					this._productFirmwareViewModel.PackageList.Add(fwPackage);
				}
			}
		}

		private void SaveFwPackageDetails()
		{
			try {
				if (this._fwPackageCollection != null) {
					// FileMode.Create truncates any existing file, so it holds exactly the current
					// collection.
					var fileStream = File.Open(this._fwPackFilePath, FileMode.Create, FileAccess.ReadWrite);
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(FwPackageCollection));
					xmlSerializer.Serialize(fileStream, this._fwPackageCollection);
					fileStream.Close();
					this.UpdateViewPackageList();
				}
			} catch (Exception) {
				// ignored
			}
		}
	}
}
