/*
 * Plain holder of a package's version and description text for display.
 */
namespace SoMove.FirmwareUpdateApplication.Model {
	public class FirmwarePackageInformationModel {
		public string VersionToDisplay { get; set; }

		public string DescriptionToDisplay { get; set; }
	}
}
