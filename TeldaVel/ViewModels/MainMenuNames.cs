/*
 * Keys that identify main-menu entries, held as string constants so choices are compared by name.
 */
namespace TeldaVel.ViewModels
{
	public struct MainMenuNames
	{
		public const string Settings = "Settings";
		public const string LoadPackages = "LoadPackages";
		public const string OpenPackage = "OpenPackage";
		public const string SendData = "SendData";
		public const string DeletePackages = "DeletePackages";
		public const string Support = "Support";
	}

}
