using System;
using System.Threading.Tasks;

namespace TeldaVel.Services
{
	/// <summary>
	/// Keep application settings.
	/// </summary>
	public interface IApplicationSettings
	{

		#region Properties

		/// <summary>
		/// Did the last software launch succeed (crash detection).
		/// </summary>
		bool LastLaunchSucceed { get; set; }

		/// <summary>
		/// Path to local folder (all files we write have to be placed in this folder).
		/// </summary>
		string LocalApplicationFolderPath { get; }

		/// <summary>
		/// Path to last package folder selected by user.
		/// </summary>
		string LastSelectedPackageFolderPath { get; set; }

		/// <summary>
		/// Last pole ID selected.
		/// </summary>
		Guid? LastSelectedPoleID { get; set; }

		/// <summary>
		/// Inspector chosen by the user.
		/// </summary>
		int? LastSelectedInspectorID { get; set; }

		/// <summary>
		/// Device ID.
		/// </summary>
		Guid DeviceID { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// SFTP credentials are reached only through asynchronous accessors.
		/// </summary>
		Task SetSFTPUserNameAsync(string p_strValue);
		Task<string> GetSFTPUserNameAsync();
		Task<bool> GetIsSFTPUserNameValidAsync();
		/// <summary>
		/// Synchronous check for a candidate name, before it is stored.
		/// </summary>
		bool GetIsUsernameValid(string p_strValue);
		Task SetSFTPPasswordAsync(string p_strValue);
		Task<string> GetSFTPPasswordAsync();

		/// <summary>
		/// Index used to order pending sync operations.
		/// </summary>
		int GetSyncOperationIndex();

		#endregion

	}

}
