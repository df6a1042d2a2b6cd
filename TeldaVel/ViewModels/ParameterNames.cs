/*
 * Keys for parameters passed between view models, as string constants. Each value matches its
 * constant's name exactly, so senders and receivers must use these fields.
 */
namespace TeldaVel.ViewModels
{
	public struct ParameterNames
	{
		public const string SelectedMainMenu = "SelectedMainMenu";
		public const string SetEditedPackage = "SetEditedPackage";
		public const string PackagesDeleted = "PackagesDeleted";
		public const string PackagesUpdated = "PackagesUpdated";
		public const string EditedGroundMeasurement = "EditedGroundMeasurement";
		public const string SettingsEdited = "SettingsEdited";
		public const string BarecodeScannerResult = "BarecodeScannerResult";
	}

}
