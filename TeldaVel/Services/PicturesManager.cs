/*
 * Keeps inspection pictures in a local Pictures tree with one folder per FolderTypes value, each
 * split into two levels named after the first four characters of the inspection GUID. Pictures
 * from the camera, the gallery or an existing folder are moved into ToSend and renamed to the GUID
 * plus a bracketed three-digit index, one above the highest index already on disk. A text file of
 * paths marked for deletion is read once into a shared list. Marked files are left out of
 * listings, and DeleteMarkedPicturesAsync retries their deletion. DeleteOldPicturesAsync purges
 * Sent pictures created two or more months ago and reports progress through an event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;


namespace TeldaVel.Services
{
    public class PicturesManager : IPicturesManager
    {
        #region Enums

        /// <summary>
        /// Each member name becomes a subfolder name under the Pictures root.
        /// GetPicturesFilesPathsAsync searches every member, so a new member adds a folder that is
        /// searched for pictures.
        /// </summary>
        private enum FolderTypes
        {
            ToSend,
            Sent,
            Temp
        }

        #endregion


        #region Attributes

        /// <summary>
        /// Holds one full path per line. MarkPictureToDeleteAsync appends to it;
        /// DeleteMarkedPicturesAsync rewrites it or deletes it.
        /// </summary>
        private string DeleteListFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PicturesToDelete.txt");

        private string RootPicturesFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pictures");

        /// <summary>
        /// Set after the first Initialize call so that later calls to InitializePluginAsync skip
        /// it.
        /// </summary>
        private bool m_bIsInitialized;

        /// <summary>
        /// Stays null until LoadPicturesToDeleteAsync runs, so null means "not loaded yet", while
        /// empty means loaded with nothing marked. Entries are compared as exact strings.
        /// </summary>
        private List<string> m_arstrPicturesToDelete;

        #endregion


        #region IPicturesManager implementation

        /// <summary>
        /// Arguments are the 1-based position of the current picture and the total number of old
        /// pictures.
        /// </summary>
        public event Action<int, int> OldPicturesDeletionStepChanged;

        /// <summary>
        /// Reading this creates the Pictures and Temp folders if they are missing, because
        /// GetPicturesFolderPath creates both.
        /// </summary>
        public string TempPicturesFolderPath => GetPicturesFolderPath(FolderTypes.Temp);

        /// <summary>
        /// Each read blocks until the deletion list is loaded, then walks the whole ToSend tree.
        /// </summary>
        public int PicturesToSendCount => GetPicturesToSendFilePaths().Count;

        /// <summary>
        /// Returns null if the folder is missing. Otherwise it moves only the files at the folder's
        /// top level into ToSend and returns their new paths in enumeration order.
        /// </summary>
        public async Task<List<string>> TidyPicturesAsync(string p_strFolderPath, Guid p_gInspectionID)
        {
            if (!Directory.Exists(p_strFolderPath))
            {
                return null;
            }

            List<string> l_arstrResult = new List<string>();
            DirectoryInfo l_diPicturesFolder = new DirectoryInfo(p_strFolderPath);
            FileInfo[] l_arfiPictures = l_diPicturesFolder.GetFiles();

            foreach (FileInfo l_fiCurrent in l_arfiPictures)
            {
                // Moves are awaited one by one because each free index is found by scanning files
                // that have already been moved. Three files after an existing [002] become [003],
                // [004] and [005].
                l_arstrResult.Add(await MovePictureToFolderAsync(l_fiCurrent.FullName, p_gInspectionID, FolderTypes.ToSend));
            }

            return l_arstrResult;
        }

        public async Task<List<string>> GetPicturesFilesPathsAsync(Guid p_gInspectionID, bool p_bIncludeToDelete = false)
        {
            // The list must be loaded before the marked-file filter below can work.
            await LoadPicturesToDeleteAsync();

            // The file name prefix is the GUID in its default lowercase, hyphenated form.
            string l_strInspectionPicturesFileNameFirstPart = GetPictureFileName(p_gInspectionID);
            List<string> l_arstrResult = new List<string>();
            string l_strPicturesFolderPath;

            foreach (FolderTypes l_ftCurrent in Enum.GetValues(typeof(FolderTypes)))
            {
                // Passing false avoids creating folders just by looking. A null result means this
                // inspection has no folder of that type, so it is skipped.
                l_strPicturesFolderPath = GetPictureFolderPath(l_ftCurrent, p_gInspectionID, false);

                if (string.IsNullOrEmpty(l_strPicturesFolderPath))
                {
                    continue;
                }

                DirectoryInfo l_diPicturesFolder = new DirectoryInfo(l_strPicturesFolderPath);
                // Matches names such as "<guid>[001].jpeg" within the inspection's bucket folder.
                string l_strSearchPattern = string.Format("{0}*.*", l_strInspectionPicturesFileNameFirstPart);
                FileInfo[] l_arfiPictures = l_diPicturesFolder.GetFiles(l_strSearchPattern);

                foreach (FileInfo l_fiCurrent in l_arfiPictures)
                {
                    if (p_bIncludeToDelete || !m_arstrPicturesToDelete.Contains(l_fiCurrent.FullName))
                    {
                        l_arstrResult.Add(l_fiCurrent.FullName);
                    }
                }
            }

            return l_arstrResult;
        }

        /// <summary>
        /// Returns null when no camera is available, when the capture comes back null, or when it
        /// has no path. Otherwise it returns the picture's new path in ToSend.
        /// </summary>
        public async Task<string> TakePictureAsync(Guid p_gInspectionID)
        {
            await CrossMedia.Current.Initialize();
            string l_strTakenPictureFilePath = null;
            string l_strResult = null;

            await InitializePluginAsync();
            if (CrossMedia.Current.IsCameraAvailable)
            {
                // Compresses to quality 80 and limits the longest side to 2048 pixels. The photo
                // is not saved to the device album.
                var l_smoOptions = new StoreCameraMediaOptions
                {
                    AllowCropping = false,
                    SaveToAlbum = false,
                    CompressionQuality = 80,
                    MaxWidthHeight = 2048,
                    PhotoSize = PhotoSize.MaxWidthHeight
                };

                // Only the path is kept. The captured file stays on disk after the MediaFile is
                // disposed and is moved afterwards.
                using (MediaFile l_mfCapture = await CrossMedia.Current.TakePhotoAsync(l_smoOptions))
                {
                    if (l_mfCapture != null)
                    {
                        l_strTakenPictureFilePath = l_mfCapture.Path;
                    }
                }
            }

            if (!string.IsNullOrEmpty(l_strTakenPictureFilePath))
            {
                l_strResult = await MovePictureToFolderAsync(l_strTakenPictureFilePath, p_gInspectionID, FolderTypes.ToSend);
            }

            return l_strResult;
        }

        /// <summary>
        /// Returns an empty list when the picker returns null. Otherwise it returns the new ToSend
        /// paths in the order the picker gave them.
        /// </summary>
        public async Task<List<string>> PickPicturesFromGalleryAsync(Guid p_gInspectionID)
        {
            await InitializePluginAsync();

            var l_pmoOptions = new PickMediaOptions
            {
                CompressionQuality = 80,
                MaxWidthHeight = 2048,
                PhotoSize = PhotoSize.MaxWidthHeight,
                SaveMetaData = true
            };

            List<MediaFile> l_armfFilesToMove = await CrossMedia.Current.PickPhotosAsync(l_pmoOptions);

            List<string> l_arstrResult = new List<string>();

            if (l_armfFilesToMove != null)
            {
                foreach (MediaFile l_mfCurrent in l_armfFilesToMove)
                {
                    // Awaited in sequence for the same reason as in TidyPicturesAsync: each move
                    // needs the previous one's index to be on disk.
                    l_arstrResult.Add(await MovePictureToFolderAsync(l_mfCurrent.Path, p_gInspectionID, FolderTypes.ToSend));
                }
            }

            return l_arstrResult;
        }

        public List<string> GetPicturesToSendFilePaths()
        {
            // The deletion list is needed to leave the marked pictures out. It is loaded off the
            // calling thread, which may be the main thread.
            Task.Run(LoadPicturesToDeleteAsync).Wait();

            string l_strToSendFolderPath = GetPicturesFolderPath(FolderTypes.ToSend);
            List<string> l_arstrResult = new List<string>();

            if (!Directory.Exists(l_strToSendFolderPath))
            {
                return l_arstrResult;
            }

            // Collects paths across every inspection's bucket folders and leaves out any path
            // marked for deletion.
            AddFilePathsInList(new DirectoryInfo(l_strToSendFolderPath), ref l_arstrResult);

            return l_arstrResult;
        }

        /// <summary>
        /// A path that is already marked is ignored. The file line is written before the in-memory
        /// list is updated, so a failed write leaves the list unchanged.
        /// </summary>
        public async Task MarkPictureToDeleteAsync(string p_strFilePath)
        {
            await LoadPicturesToDeleteAsync();

            if (m_arstrPicturesToDelete.Contains(p_strFilePath))
            {
                return;
            }

            using (StreamWriter l_swAdd = new StreamWriter(DeleteListFilePath, true))
            {
                await l_swAdd.WriteLineAsync(p_strFilePath);
            }
            m_arstrPicturesToDelete.Add(p_strFilePath);

        }

        /// <summary>
        /// Entries whose file deletes successfully are dropped, and so are entries whose file no
        /// longer exists. Entries whose file cannot be deleted stay for a later call.
        /// </summary>
        public async Task DeleteMarkedPicturesAsync()
        {
            await LoadPicturesToDeleteAsync();

            if (m_arstrPicturesToDelete.Count == 0)
            {
                return;
            }

            // The index advances only when an entry is kept, because RemoveAt shifts the next
            // entry into the current slot. For [a (missing), b (locked), c], a is removed, b is
            // kept at index 0, then c is deleted and removed, leaving [b].
            for (int l_nIndex = 0; l_nIndex < m_arstrPicturesToDelete.Count; )
            {
                string l_strFilePath = m_arstrPicturesToDelete[l_nIndex];
                bool l_bMustDelete = File.Exists(l_strFilePath);

                if (l_bMustDelete)
                {
                    try
                    {
                        File.Delete(l_strFilePath);
                        l_bMustDelete = false;
                    }
                    catch (Exception)
                    {
                        // nothing to do, keep file path to delete
                    }
                }

                if (l_bMustDelete)
                {
                    l_nIndex++;
                }
                else
                {
                    m_arstrPicturesToDelete.RemoveAt(l_nIndex);
                }
            }

            // The file is overwritten rather than appended so that it holds exactly the remaining
            // entries. If none remain, the file is removed.
            if (m_arstrPicturesToDelete.Count > 0)
            {
                using (StreamWriter l_swRemaining = new StreamWriter(DeleteListFilePath))
                {
                    foreach (string l_strCurrent in m_arstrPicturesToDelete)
                    {
                        await l_swRemaining.WriteLineAsync(l_strCurrent);
                    }
                }
            }
            else if (File.Exists(DeleteListFilePath))
            {
                File.Delete(DeleteListFilePath);
            }
        }

        /// <summary>
        /// Does nothing if the file is missing. It expects a path under the ToSend root and mirrors
        /// its bucket subfolders under Sent.
        /// </summary>
        public async Task MovePictureToSentFolderAsync(string p_strFilePath)
        {
            if (!File.Exists(p_strFilePath))
            {
                return;
            }

            string l_strOldRootFolderPath = GetPicturesFolderPath(FolderTypes.ToSend);
            string l_strNewRootFolderPath = GetPicturesFolderPath(FolderTypes.Sent);
            // Text replacement swaps the root and keeps the buckets. For example,
            // Pictures/ToSend/3F/2A/x.jpeg becomes Pictures/Sent/3F/2A/x.jpeg.
            string l_strDestinationFilePath = p_strFilePath.Replace(l_strOldRootFolderPath, l_strNewRootFolderPath);
            string l_strDestinationFolderPath = Path.GetDirectoryName(l_strDestinationFilePath);
            string l_strSourceFolderPath = Path.GetDirectoryName(p_strFilePath);

            if (!Directory.Exists(l_strDestinationFolderPath))
            {
                Directory.CreateDirectory(l_strDestinationFolderPath);
            }

            File.Move(p_strFilePath, l_strDestinationFilePath);

            // First tries the second-level bucket. If that folder is removed, its first-level
            // parent is tried as well, so the ToSend root itself is never reached.
            if (await DeleteEmptyDirectoryAsync(l_strSourceFolderPath))
            {
                l_strSourceFolderPath = Path.GetDirectoryName(l_strSourceFolderPath);
                await DeleteEmptyDirectoryAsync(l_strSourceFolderPath);
            }
        }

        /// <summary>
        /// Returns the number of old pictures found, including any that were missing or could not
        /// be deleted.
        /// </summary>
        public async Task<int> DeleteOldPicturesAsync()
        {
            string l_strSentFolderPath = GetPicturesFolderPath(FolderTypes.Sent);

            if (!Directory.Exists(l_strSentFolderPath))
            {
                return 0;
            }

            DirectoryInfo l_diSentFolder = new DirectoryInfo(l_strSentFolderPath);
            List<string> l_arstrPictures = new List<string>();

            // The cutoff is midnight today minus two months. A file is skipped only if it was
            // created after the cutoff, so a file created exactly at the cutoff counts as old.
            DateTime l_dtLimit = DateTime.Today.AddMonths(-2);
            // The deletion list is not loaded here, so marked files are left out only if another
            // call has already loaded the list.
            AddFilePathsInList(l_diSentFolder, ref l_arstrPictures, l_dtLimit);

            int l_nIndex = 1;
            foreach (string l_strCurrent in l_arstrPictures)
            {
                // Raised before each deletion attempt. With three pictures the calls are (1,3),
                // (2,3) and (3,3).
                OldPicturesDeletionStepChanged?.Invoke(l_nIndex++, l_arstrPictures.Count);

                if (File.Exists(l_strCurrent))
                {
                    try
                    {
                        File.Delete(l_strCurrent);
                    }
                    catch
                    {
                        // A picture that cannot be deleted now is recorded so that
                        // DeleteMarkedPicturesAsync can retry it.
                        await MarkPictureToDeleteAsync(l_strCurrent);
                    }
                }
            }

            // Removes bucket folders left empty, but keeps the Sent folder itself.
            await DeleteEmptySubDirectoriesAsync(l_strSentFolderPath);

            return l_arstrPictures.Count;
        }

        #endregion


        #region Methods

        #region Private methods

        #region InitializePluginAsync

        /// <summary>
        /// Initializes the plugin for taking pictures.
        /// </summary>
        private async Task InitializePluginAsync()
        {
            if (m_bIsInitialized)
            {
                return;
            }

            await CrossMedia.Current.Initialize();
            m_bIsInitialized = true;
        }

        #endregion


        #region MovePictureToFolderAsync

        /// <summary>
        /// Creates the target bucket folder if needed and returns the full destination path.
        /// File.Move throws if the source is missing or the destination already exists.
        /// </summary>
        private async Task<string> MovePictureToFolderAsync(string p_strFilePath, Guid p_gInspectionID, FolderTypes p_ftType)
        {
            string l_strFolderPath = GetPictureFolderPath(p_ftType, p_gInspectionID);
            string l_strFileName = await GetFreePictureFileNameAsync(p_gInspectionID);
            string l_strDestinationFilePath = Path.Combine(l_strFolderPath, l_strFileName);

            File.Move(p_strFilePath, l_strDestinationFilePath);

            return l_strDestinationFilePath;
        }

        #endregion


        #region DeleteEmptyDirectoryAsync

        /// <summary>
        /// Returns true only when the folder had no files and no subfolders and was deleted.
        /// MovePictureToSentFolderAsync uses this result to decide whether to check the parent
        /// folder.
        /// </summary>
        private async Task<bool> DeleteEmptyDirectoryAsync(string p_strFolderPath)
        {
            DirectoryInfo l_diCurrent = new DirectoryInfo(p_strFolderPath);

            if (l_diCurrent.GetDirectories().Length > 0)
            {
                return false;
            }

            if (l_diCurrent.GetFiles().Length > 0)
            {
                return false;
            }

            await Task.Run(() => Directory.Delete(p_strFolderPath));
            return true;
        }

        #endregion


        #region GetPictureFileName

        private string GetPictureFileName(Guid p_gInspectionID)
        {
            // Gives the GUID in its default hyphenated lowercase form. It is used as the file name
            // prefix for searching.
            return string.Format(CultureInfo.InvariantCulture, "{0}", p_gInspectionID);
        }

        #endregion


        #region GetPictureFolderPath

        /// <summary>
        /// Gets the folder path where pictures must be or are saved depending on the picture folder type and the inspection id.
        /// </summary>
        /// <param name="p_ftType">The <see cref="FolderTypes" /> that determines the specific path for the picture.</param>
        /// <param name="p_gInspectionID">The <see cref="Guid" /> associated with the pictures.</param>
        /// <param name="p_bEnsureExists">A <see cref="bool" /> value indicating whether to ensure that folder exists. If <c>true</c>, the folder will be created.</param>
        /// <returns>The folder path where the pictures must be or are.</returns>
        /// <remarks>
        /// If <paramref name="p_bEnsureExists" /> is <c>false</c>, the folder must exist otherwise <c>null</c> will be returned.
        /// </remarks>
        private string GetPictureFolderPath(FolderTypes p_ftType, Guid p_gInspectionID, bool p_bEnsureExists = true)
        {
            string l_strTypeFolderPath = GetPicturesFolderPath(p_ftType);
            // The first four characters come from the GUID's leading eight hex digits, so they
            // never include a hyphen. "3f2a…" becomes "3F2A", which gives folder 3F containing
            // folder 2A. Folder names are uppercase while file names stay lowercase.
            string l_strIDAsString = Convert.ToString(p_gInspectionID, CultureInfo.InvariantCulture).Substring(0, 4).ToUpper();
            string l_strFolderPath = null;

            if (p_bEnsureExists)
            {
                l_strFolderPath = EnsureFolderExists(l_strTypeFolderPath, l_strIDAsString.Substring(0, 2));
                l_strFolderPath = EnsureFolderExists(l_strFolderPath, l_strIDAsString.Substring(2, 2));
            }
            else
            {
                // Built without creating anything. The path is returned only if the second-level
                // folder already exists.
                l_strFolderPath = Path.Combine(l_strTypeFolderPath, l_strIDAsString.Substring(0, 2), l_strIDAsString.Substring(2, 2));

                if (!Directory.Exists(l_strFolderPath))
                {
                    l_strFolderPath = null;
                }
            }

            return l_strFolderPath;
        }

        #endregion


        #region EnsureFolderExists

        /// <summary>
        /// Enures that a folder exits. Creates it if it does not exists.
        /// </summary>
        /// <param name="p_strRootPath">The root path of the folder.</param>
        /// <param name="p_strFolderName">The name of the folder. Can be <c>null</c>.</param>
        /// <returns>The path of the folder.</returns>
        /// <remarks>
        /// If <paramref name="p_strFolderName"/> is <c>null</c>, the root path will be treated.
        /// </remarks>
        private string EnsureFolderExists(string p_strRootPath, string p_strFolderName)
        {
            // With a null or empty folder name, the root path itself is checked and created.
            string l_strResult = p_strRootPath;

            if (!string.IsNullOrEmpty(p_strFolderName))
            {
                l_strResult = Path.Combine(p_strRootPath, p_strFolderName);
            }

            if (!Directory.Exists(l_strResult))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(l_strResult);
            }

            return l_strResult;
        }

        #endregion


        #region GetPicturesFolderPath

        /// <summary>
        /// Gets the folder path where pictures are saved, depending on a <see cref="FolderTypes" />.
        /// </summary>
        /// <param name="p_ftType">The <see cref="FolderTypes" /> of the path.</param>
        /// <returns>The folder path.</returns>
        private string GetPicturesFolderPath(FolderTypes p_ftType)
        {
            // Both the Pictures root and the type folder are created on every call, so each path
            // lookup may write to disk.
            string l_strParentPath = EnsureFolderExists(RootPicturesFolderPath, null);
            return EnsureFolderExists(l_strParentPath, Convert.ToString(p_ftType, CultureInfo.InvariantCulture));
        }

        #endregion


        #region GetFreePictureFileNameAsync

        private async Task<string> GetFreePictureFileNameAsync(Guid p_gInspectionID)
        {
            // Marked pictures are included so that their indexes are not reused while their files
            // may still be on disk.
            List<string> l_arstrFiles = await GetPicturesFilesPathsAsync(p_gInspectionID, true);
            int l_nMax = 0;

            foreach (string l_strCurrent in l_arstrFiles)
            {
                // Takes the text between the first '[' and the next ']' of the full path. For
                // example, "…/<guid>[007].jpeg" gives "007", which becomes 7.
                int l_nCurrentIndex = Convert.ToInt32(l_strCurrent.Split(new char[] { '[', ']' })[1], CultureInfo.InvariantCulture);

                if (l_nCurrentIndex > l_nMax)
                {
                    l_nMax = l_nCurrentIndex;
                }
            }

            // Uses the highest index plus one, so gaps are not refilled. Existing [001] and [003]
            // give [004]. With no files the name is [001]. The "000" format pads to three digits,
            // and index 1000 would print four.
            return string.Format(CultureInfo.InvariantCulture, "{0}[{1:000}].jpeg", p_gInspectionID, l_nMax + 1);
        }

        #endregion


        #region LoadPicturesToDeleteAsync

        private async Task LoadPicturesToDeleteAsync()
        {
            // Loads only once. Later changes reach both the list and the file through
            // MarkPictureToDeleteAsync and DeleteMarkedPicturesAsync.
            if (m_arstrPicturesToDelete != null)
            {
                return;
            }

            // The list is created before the file check so that a missing file still counts as
            // loaded, with nothing marked.
            m_arstrPicturesToDelete = new List<string>();

            if (!File.Exists(DeleteListFilePath))
            {
                return;
            }

            using (StreamReader l_srReader = new StreamReader(DeleteListFilePath))
            {
                string l_strCurrent = await l_srReader.ReadLineAsync();

                while (l_strCurrent != null)
                {
                    // Blank lines and repeated paths are skipped, so duplicates in the file
                    // collapse to one entry.
                    if (!string.IsNullOrWhiteSpace(l_strCurrent) && !m_arstrPicturesToDelete.Contains(l_strCurrent))
                    {
                        m_arstrPicturesToDelete.Add(l_strCurrent);
                    }
                    l_strCurrent = await l_srReader.ReadLineAsync();
                }
            }
        }

        #endregion


        #region AddFilePathsInList

        /// <summary>
        /// Walks depth-first, adding a folder's files before recursing into its subfolders. Marked
        /// paths are skipped only if the deletion list is loaded. When a cutoff date is given,
        /// files created after it are skipped.
        /// </summary>
        private void AddFilePathsInList(DirectoryInfo p_diRoot, ref List<string> p_arstrToFill, DateTime? p_dtOldFilter = null)
        {
            FileInfo[] l_arfiFiles = p_diRoot.GetFiles();

            foreach (FileInfo l_fiCurrent in l_arfiFiles)
            {
                if (m_arstrPicturesToDelete?.Contains(l_fiCurrent.FullName) == true)
                {
                    continue;
                }

                if (p_dtOldFilter != null && l_fiCurrent.CreationTime > p_dtOldFilter)
                {
                    continue;
                }

                p_arstrToFill.Add(l_fiCurrent.FullName);
            }

            DirectoryInfo[] l_ardiDirectories = p_diRoot.GetDirectories();
            foreach (DirectoryInfo l_diCurrent in l_ardiDirectories)
            {
                AddFilePathsInList(l_diCurrent, ref p_arstrToFill, p_dtOldFilter);
            }
        }

        #endregion


        #region DeleteEmptySubDirectoriesAsync

        /// <summary>
        /// Works bottom-up: subfolders are cleaned before their parent is checked, so a chain of
        /// empty folders collapses in one pass. Folders that fail to delete are quietly left in
        /// place.
        /// </summary>
        private async Task DeleteEmptySubDirectoriesAsync(string p_strRootFolderPath)
        {
            string[] l_arstrDirectories = Directory.GetDirectories(p_strRootFolderPath);

            for (int l_nIndex = 0; l_nIndex < l_arstrDirectories.Length; l_nIndex++)
            {
                string l_strCurrent = l_arstrDirectories[l_nIndex];
                await DeleteEmptySubDirectoriesAsync(l_strCurrent);

                if (Directory.GetFiles(l_strCurrent).Length == 0 && Directory.GetDirectories(l_strCurrent).Length == 0)
                {
                    await Task.Run(() => { try { Directory.Delete(l_strCurrent); } catch { } });
                }
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
