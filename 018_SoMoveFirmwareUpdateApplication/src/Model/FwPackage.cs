/*
 * Keeps a serializable list of known firmware package files, identified by path.
 * GetFwPackageInstanceData returns the entry whose path matches regardless of case, or creates and
 * appends one, so repeated lookups of a path yield the same instance.
 * RemoveInValidFwPackageEntries drops entries whose files no longer exist.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SoMove.FirmwareUpdateApplication.Model {
	[Serializable]
	public class FwPackage {
		public string PackageName { get; set; }
		public string FwPackageFilePath { get; set; }
	}

	public class FwPackageCollection {
		public FwPackageCollection()
		{
			this.FwPackages = new List<FwPackage>();
		}

		public List<FwPackage> FwPackages { get; set; }

		public FwPackage GetFwPackageInstanceData(string fwPackageName, string fwPackageFilePath)
		{
			FwPackage fwPackage = null;

			try {
				if (this.FwPackages != null) {
					foreach (FwPackage package in this.FwPackages) {
						// Only the path is compared, so a known path keeps its stored name even
						// when a different name is passed.
						if (package.FwPackageFilePath.Equals(fwPackageFilePath, StringComparison.CurrentCultureIgnoreCase)) {
							fwPackage = package;
							break;
						}
					}
				}

				if (fwPackage == null) {
					fwPackage = new FwPackage { FwPackageFilePath = fwPackageFilePath, PackageName = fwPackageName };
					this.FwPackages?.Add(fwPackage);
				}
			} catch (Exception) {
				// ignored
			}

			return fwPackage;
		}

		public void RemoveInValidFwPackageEntries()
		{
			try {
				List<FwPackage> removeList = new List<FwPackage>();

				if (this.FwPackages != null) {
					foreach (FwPackage package in this.FwPackages) {
						if (!File.Exists(package.FwPackageFilePath)) {
							removeList.Add(package);
						}
					}
				}

				// Removal runs after the scan because changing a List inside its foreach throws.
				foreach (FwPackage package in removeList) {
					this.FwPackages?.Remove(package);
				}
			} catch (Exception) {
				// ignored
			}
		}
	}
}
