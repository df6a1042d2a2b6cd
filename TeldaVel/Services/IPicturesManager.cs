using TeldaVel.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TeldaVel.Services
{
	/// <summary>
	/// Manage pictures.
	/// Should not interact with GUI.
	/// </summary>
	public interface IPicturesManager
	{

		#region Events

		/// <summary>
		/// Reports deletion progress as two counts while old pictures are cleared.
		/// </summary>
		event Action<int, int> OldPicturesDeletionStepChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Folder where pictures taken will be directly saved.
		/// </summary>
		string TempPicturesFolderPath { get; }

		/// <summary>
		/// Number of pictures to be sent to cloud.
		/// </summary>
		int PicturesToSendCount { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Process raw pictures taken by user to final version which will be saved locally and sent to cloud.
		/// Should be called by picture manager only.
		/// </summary>
		Task<List<string>> TidyPicturesAsync(string p_strFolderPath, Guid p_gInspectionID);

		/// <summary>
		/// Provide the list of pictures for specified inspection.
		/// </summary>
		Task<List<string>> GetPicturesFilesPathsAsync(Guid p_gInspectionID, bool p_bIncludeToDelete = false);

		/// <summary>
		/// Get pictures paths of pictures to send on cloud.
		/// </summary>
		List<string> GetPicturesToSendFilePaths();

		/// <summary>
		/// Asynchronous call.
		/// Take the picture and save it to the file system associated to the inspection.
		/// </summary>
		/// <param name="p_gInspectionID">Container ID</param>
		/// <returns>Local file path of the picture</returns>
		Task<string> TakePictureAsync(Guid p_gInspectionID);

		/// <summary>
		/// Asynchronous call.
		/// Pick pictures from phone gallery and associate them to specified container.
		/// </summary>
		/// <param name="p_gInspectionID">Container ID</param>
		/// <returns>List of pictures file path</returns>
		Task<List<string>> PickPicturesFromGalleryAsync(Guid p_gInspectionID);

		/// <summary>
		/// Mark picture to be deleted during the next call to DeleteMarkedPicturesAsync.
		/// </summary>
		Task MarkPictureToDeleteAsync(string p_strFilePath);

		/// <summary>
		/// Delete marked pictures (delete+move to local archives folder)
		/// </summary>
		Task DeleteMarkedPicturesAsync();

		/// <summary>
		/// Move picture to sent folder.
		/// Throw exception: InspectionNotFoundException, ArgumentNullException
		/// </summary>
		Task MovePictureToSentFolderAsync(string p_strFilePath);

		/// <summary>
		/// Delete old pictures (already sent to server).
		/// Intervene only when local memory is getting full.
		/// Pictures are only moved to archive folder.
		/// </summary>
		/// <returns>Number of pictures moved</returns>
		Task<int> DeleteOldPicturesAsync();

		#endregion

	}

}
