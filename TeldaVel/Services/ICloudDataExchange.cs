using TeldaVel.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Renci.SshNet;

namespace TeldaVel.Services
{
	/// <summary>
	/// Sensitive operations.
	/// </summary>
	public enum DataOperations
	{
		Insert,
		Update,
		Delete
	}

	/// <summary>
	/// Manage the cloud communications.
	/// </summary>
	public interface ICloudDataExchange
	{

		#region Events

		/// <summary>
		/// Each report carries a text and an optional fraction; null when progress is unknown.
		/// </summary>
		event EventHandler<Tuple<string, double?>> TransferProgressChanged;
		event EventHandler<int> DataToSendCountChanged;
		
		#endregion  

		#region Properties

		/// <summary>
		/// Number of data to send.
		/// </summary>
		int DataToSendCount { get; }

		/// <summary>
		/// Address the software update is fetched from.
		/// </summary>
		string SoftwareUpdateURI { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// ConnectAsync is meant to come before transfers and DisconnectAsync after them.
		/// </summary>
		Task ConnectAsync();
		Task<List<PackageDescription>> LoadPackagesListAsync();
		List<PackageDescription> GetLocalPackagesList();
		Task DownloadPackageAsync(string p_strPackageID);
		/// <summary>
		/// Records a pending change for a later SendDataAsync.
		/// </summary>
		void WriteXMLPendingOperation<T>(T p_tData) where T : BaseGuid;
		Task DisconnectAsync();
		Task SendDataAsync();
		/// <summary>
		/// Upload picture to cloud.
		/// </summary>
		Task SendPictureAsync(string p_strLocalFilePath);

		/// <summary>
		/// Send database file to cloud.
		/// </summary>
		Task SendDatabaseFileAsync(string p_strFilePath);

		/// <summary>
		/// Send package to support.
		/// </summary>
		Task SendPackageToSupportAsync(string p_strPackageFolderPath);

		/// <summary>
		/// Get package from support server.
		/// </summary>
		Task RestorePackageFromSupportAsync();

		/// <summary>
		/// Server version, to compare with the running build.
		/// </summary>
		Task<Version> GetRemoteSoftwareVersionAsync();

		#endregion

	}

}
