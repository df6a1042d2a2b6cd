using System;
using System.Collections.Generic;
using TeldaVel.Models;
using System.Threading.Tasks;

namespace TeldaVel.Services
{
	/// <summary>
	/// Managing local storage.
	/// </summary>
	public interface IDataService
	{

		#region Properties

		/// <summary>
		/// Package open.
		/// </summary>
		Package CurrentPackage { get; }

		/// <summary>
		/// Inspectors the user can pick from.
		/// </summary>
		IReadOnlyList<Inspector> Inspectors { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Set the package to manipulate.
		/// </summary>
		Task SetCurrentPackageAsync(PackageDescription p_pdDescription);

		/// <summary>
		/// Clear a package from local saving.
		/// </summary>
		Task DeletePackage(PackageDescription p_pdDescription);

		/// <summary>
		/// Each level is fetched by its parent ID, following the network, tension, post, start,
		/// pole chain.
		/// </summary>
		Task<IReadOnlyList<Network>> GetNetworksAsync();
		Task<IReadOnlyList<Tension>> GetTensionsAsync(Guid p_gNetworkID);
		Task<IReadOnlyList<Post>> GetPostsAsync(Guid p_gTensionID);
		Task<IReadOnlyList<Start>> GetStartsAsync(Guid p_gPostID);
		Task<IReadOnlyList<Pole>> GetPolesAsync(Guid p_gStartID);
		Task<IReadOnlyList<GroundMeasurement>> GetGroundMeasurementsAsync(Guid p_gPoleID);

		/// <summary>
		/// Get all IDName.
		/// </summary>
		Task LoadIDNamesAsync();

		/// <summary>
		/// Insert/Update item.
		/// </summary>
		Task<bool> InsertUpdateItemAsync<T>(T p_tItem) where T : BaseGuid;

		/// <summary>
		/// Delete item.
		/// </summary>
		Task<bool> DeleteItemAsync<T>(T p_tItem) where T : BaseGuid;

		/// <summary>
		/// Write pending operations on cloud.
		/// </summary>
		Task WritePendingOperationsAsync(ICloudDataExchange p_cdeCloudDataExchange);

		/// <summary>
		/// Backup database.
		/// </summary>
		Task<string> BackupDatabaseAsync(string p_strBackupFolderPath);

		/// <summary>
		/// Lets the database file be released, e.g. for backup or upload, until ResumeConnection is
		/// called.
		/// </summary>
		Task SuspendConnectionAsync();
		void ResumeConnection();

		#endregion

	}



}
