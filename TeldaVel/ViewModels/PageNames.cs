/*
 * Page keys as string constants, each equal to its field name, used to refer to pages by name.
 */
namespace TeldaVel.ViewModels
{
	public struct PageNames
	{
		public const string MainPage = "MainPage";
		public const string MainMenuPopupPage = "MainMenuPopupPage";
		public const string SettingsPage = "SettingsPage";
		public const string EditGroundMeasurementPage = "EditGroundMeasurementPage";
		public const string PicturesAndRemarksPage = "PicturesAndRemarksPage";
		public const string BarcodeScannerPage = "BarcodeScannerPage";
	}

}
