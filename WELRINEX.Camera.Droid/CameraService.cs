using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace WELRINEX.Camera.Droid
{
    /// <summary>
    /// [<see cref="CameraService"/>]
    /// Class providing camera access to the Xamarin.Forms application.
    /// Can take photos and retrieve photos from default location.
    /// </summary>
    /// <seealso cref="WELRINEX.Camera.ICameraService" />
    public class CameraService : ICameraService
    {
        #region Camera ICameraService's members

        /// <summary>
        /// Launches the default camera.
        /// </summary>
        public void StartCamera()
        {
            try
            {
                // The camera is started from the application context, not from an activity, so the
                // NewTask flag is needed for StartActivity to be allowed. Any failure, such as
                // having no camera app, is ignored.
                Android.Content.Intent l_itCameraIntent = new Android.Content.Intent(Android.Provider.MediaStore.IntentActionStillImageCamera);
                l_itCameraIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(l_itCameraIntent);
            }
            catch (Exception p_exError)
            {
                // Do nothing
                _ = p_exError;
            }
        }
        #region Snatch

        /// <summary>
        /// Gets the picture gallery folder paths.
        /// </summary>
        /// <value>
        /// The picture gallery folder paths.
        /// </value>
        private IEnumerable<string> PicturesGalleryFolderPaths => new string[] {
                                                                        // External (storage type independant)
                                                                        Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath,
                                                                        // External (storage type independant)
                                                                        Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath
                                                                      };

        /// <summary>
        /// [<see cref="CameraService.SnatchPicturesAsync"/>] <br/>
        /// Retrieves all pictures taken since the start of the camera, removes them from source folder and moves them to the given destination folder.
        /// Two usefull actions can be done during the move: scaling and saving to JPEG.
        /// Warning: the source folder contains pictures taken since the start of the camera.
        /// </summary>
        /// <param name="p_lNewerThanTicks">Timestamp in "ticks" format of the start of the camera. Used to consider the pictures in source folder belonging to the right session.</param>
        /// <param name="p_strDestFolderPath">Destination folder path where to move files. Folder is created if not already existing.</param>
        /// <param name="p_nMaxSide">The biggest side of the scaled picture.</param>
        /// <param name="p_nQuality">The picture quality from 1 to 100, using JPEG compression.</param>
        /// <returns>
        /// Returns the list of the moved pictures with their new path.
        /// </returns>
        public async Task<List<string>> SnatchPicturesAsync(long p_lNewerThanTicks, string p_strDestFolderPath, int p_nMaxSide, int p_nQuality)
        {
            List<string> l_arstrPicturesResult = new List<string>();

            // Ensure that destination folder exists
            if (!Directory.Exists(p_strDestFolderPath))
            {
                // The folder is created before any move, so the DirectoryInfo below always refers
                // to an existing folder.
                _ = Directory.CreateDirectory(p_strDestFolderPath);
            }

            DirectoryInfo l_diDestination = new DirectoryInfo(p_strDestFolderPath);

            // Any external storage of the device may have been used to store pictures: esp. SD card
            foreach (string l_strPicturesGalleryFolderPath in PicturesGalleryFolderPaths)
            {
                // A folder is searched only while external storage is mounted. An error in one
                // gallery folder skips that folder but does not stop the others.
                if (Directory.Exists(l_strPicturesGalleryFolderPath)
                    && "mounted".Equals(Android.OS.Environment.ExternalStorageState))
                {
                    try
                    {
                        DirectoryInfo l_diSource = new DirectoryInfo(l_strPicturesGalleryFolderPath);

                        IEnumerable<string> l_arstrSnatchedPictures = await SnatchPicturesAsync(l_diSource, l_diDestination, p_lNewerThanTicks, p_nMaxSide, p_nQuality);
                        l_arstrPicturesResult.AddRange(l_arstrSnatchedPictures);
                    }
                    catch (Exception p_exError)
                    {
                        // Do nothing
                        _ = p_exError;
                    }
                }
            }

            return l_arstrPicturesResult;
        }

        /// <summary>
        /// [<see cref="CameraService.ResizeJpegPictureAsync"/>] <br/>
        /// Resizes a picture data set, lowering its quality.
        /// Supports only JPEG picture format.
        /// </summary>
        /// <param name="p_arbData">The data of the picture to resize. Quality must be in the JPEG format.</param>
        /// <param name="p_rtResizeType">Type of the resizing.</param>
        /// <param name="p_nMaxSide">The biggest side of the scaled picture.</param>
        /// <param name="p_nQuality">The picture quality from 1 to 100, using JPEG compression.</param>
        /// <returns>
        /// Returns the stream of the result data. Returns null if unable to carry out the operation.
        /// </returns>
        public async Task<byte[]> ResizeJpegPictureAsync(byte[] p_arbData, ResizeType p_rtResizeType, int p_nMaxSide, int p_nQuality)
        {
            Android.Graphics.BitmapFactory.Options l_boOptions = new Android.Graphics.BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            using (MemoryStream l_msData = new MemoryStream(p_arbData))
            {
                try
                {
                    // With InJustDecodeBounds set, this pass only fills OutWidth and OutHeight and
                    // returns no bitmap, so the full image is not decoded just to measure it.
                    _ = await Android.Graphics.BitmapFactory.DecodeStreamAsync(l_msData, null, l_boOptions);
                }
                catch (Exception p_exError)
                {
                    // Do nothing
                    _ = p_exError;
                    return null;
                }

                int l_nResultWidth = l_boOptions.OutWidth;
                int l_nResultHeight = l_boOptions.OutHeight;
                int l_nReferenceSide = p_nMaxSide;

                // The reference side is the one compared with the maximum. Both takes the longer
                // side, Height and Width take that side, and any other value leaves it equal to
                // the maximum, so no scaling happens.
                switch (p_rtResizeType)
                {
                    case ResizeType.Both:
                        l_nReferenceSide = Math.Max(l_boOptions.OutWidth, l_boOptions.OutHeight);
                        break;
                    case ResizeType.Height:
                        l_nReferenceSide = l_boOptions.OutHeight;
                        break;
                    case ResizeType.Width:
                        l_nReferenceSide = l_boOptions.OutWidth;
                        break;
                    default:
                        break;
                }

                if (l_nReferenceSide > p_nMaxSide)
                {
                    // Both sides are scaled by the same ratio to keep the aspect ratio, and the
                    // results are truncated. Example: 4000x3000 with a maximum of 1600 gives a
                    // ratio of 0.4, so 1600x1200.
                    double l_dbRatio = p_nMaxSide / (double)l_nReferenceSide;
                    l_nResultWidth = (int)(l_nResultWidth * l_dbRatio);
                    l_nResultHeight = (int)(l_nResultHeight * l_dbRatio);
                }

                l_boOptions.InSampleSize = CalculateInSampleSize(l_boOptions, l_nResultWidth, l_nResultHeight);
                // Writing the target size into OutHeight and OutWidth does not drive decoding;
                // InSampleSize reduces the decoded bitmap, which is then scaled to the target size.
                l_boOptions.OutHeight = l_nResultHeight;
                l_boOptions.OutWidth = l_nResultWidth;
                l_boOptions.InJustDecodeBounds = false;

                try
                {
                    // If the data cannot be decoded, the bitmap is null and the exception it
                    // causes leads to a null return.
                    using (Android.Graphics.Bitmap l_bmpOriginal = await Android.Graphics.BitmapFactory.DecodeByteArrayAsync(p_arbData, 0, p_arbData.Length, l_boOptions))
                    using (Android.Graphics.Bitmap l_bmpResult = Android.Graphics.Bitmap.CreateScaledBitmap(l_bmpOriginal, l_nResultWidth, l_nResultHeight, true))
                    using (MemoryStream l_msResult = new MemoryStream())
                    {
                        l_bmpResult.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, p_nQuality, l_msResult);
                        // The bitmap is recycled right after compressing to free its native pixel
                        // memory early, and the GC.Collect call releases the managed wrappers of
                        // large bitmaps when many photos are handled in a row.
                        l_bmpOriginal.Recycle();

                        await l_msResult.FlushAsync();
                        GC.Collect();

                        // The compressed bytes are returned from the stream before it is disposed.
                        return l_msResult.ToArray();
                    }
                }
                catch (Exception p_exError)
                {
                    // Do nothing
                    _ = p_exError;
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes a file from a folder visible in the gallery.
        /// </summary>
        /// <param name="p_strFilePath">The file path.</param>
        private void RemoveFileFromGallery(string p_strFilePath)
        {
            const string c_strContentResolverDataColumn = "_data=?";
            Java.IO.File l_jfToRemove = new Java.IO.File(p_strFilePath);

            Android.Content.ContentResolver l_crResolver = Android.App.Application.Context.ContentResolver;
            Android.Net.Uri l_uriExternal = Android.Provider.MediaStore.Files.GetContentUri("external");

            // The MediaStore row is matched on its stored file path. The canonical path is tried
            // first, and the absolute path is tried only when nothing was deleted, since the
            // stored form can differ when the path contains links.
            int l_nRowsDeleted = l_crResolver.Delete(l_uriExternal, c_strContentResolverDataColumn, new string[] { l_jfToRemove.CanonicalPath });
            if (l_nRowsDeleted == 0)
            {
                l_crResolver.Delete(l_uriExternal, c_strContentResolverDataColumn, new string[] { l_jfToRemove.AbsolutePath });
            }
        }

        /// <summary>
        /// Moves a file and removes it from Gallery.
        /// </summary>
        /// <param name="p_fiToMove">Source file info.</param>
        /// <param name="p_strDestFolderPath">The destination path.</param>
        /// <returns>
        /// Returns the new destination file path. Returns null if operation failed.
        /// </returns>
        private async Task<string> MoveFileAsync(FileInfo p_fiToMove, string p_strDestFolderPath)
        {
            string l_strSourceFilePath = p_fiToMove.FullName;
            string l_strDestFilePath = Path.Combine(p_strDestFolderPath, p_fiToMove.Name);

            // Ensure name of destination file is unique
            if (File.Exists(l_strDestFilePath))
            {
                int l_nNewFileIndex = 0;
                StringBuilder l_stbNewFileNameBuilder = new StringBuilder();

                l_stbNewFileNameBuilder.Append(Path.GetFileNameWithoutExtension(p_fiToMove.Name));
                l_stbNewFileNameBuilder.Append("({0:00})");
                l_stbNewFileNameBuilder.Append(Path.GetExtension(p_fiToMove.Name));

                do
                {
                    l_strDestFilePath = Path.Combine(p_strDestFolderPath, string.Format(CultureInfo.InvariantCulture, l_stbNewFileNameBuilder.ToString(), l_nNewFileIndex++));
                }
                while (File.Exists(l_strDestFilePath));
            }

            int l_nTryCount = 0;
            bool l_bSucceed = false;

            while (!l_bSucceed)
            {
                try
                {
                    // A move can fail for a short time while the camera is still writing the file.
                    // The move is tried once and then retried up to five more times, 200 ms apart,
                    // before giving up with null.
                    p_fiToMove.MoveTo(l_strDestFilePath);
                    l_bSucceed = true;
                }
                catch (Exception p_exError)
                {
                    // Do nothing
                    _ = p_exError;
                    l_nTryCount++;

                    const int c_nMaxCount = 5;
                    if (l_nTryCount > c_nMaxCount)
                    {
                        return null;
                    }

                    // Retry after a delay
                    await Task.Delay(200);
                }
            }

            // Once have recovered on internal memory, suppressing file from gallery (external)
            try
            {
                // The gallery entry is removed only after a successful move, and any failure here
                // is ignored, because the file already sits in the destination.
                RemoveFileFromGallery(l_strSourceFilePath);
            }
            catch (Exception p_exError)
            {
                // Do nothing
                _ = p_exError;
            }

            return l_strDestFilePath;
        }

        /// <summary>
        /// Snatches the pictures in directory specified.
        /// </summary>
        /// <param name="p_diSource">Directoty info for source pict.</param>
        /// <param name="p_diDestination">The destination.</param>
        /// <param name="p_lCameraStartedTicks">Running camera event time.</param>
        /// <param name="p_nMaxSide">Maximum side.</param>
        /// <param name="p_nQuality">Quality.</param>
        /// <returns>
        /// The new paths of the moved and resized pictures.
        /// </returns>
        private async Task<IEnumerable<string>> SnatchPicturesAsync(DirectoryInfo p_diSource, DirectoryInfo p_diDestination, long p_lCameraStartedTicks, int p_nMaxSide, int p_nQuality)
        {
            List<string> l_arstrResult = new List<string>();

            // Files taken with the camera since the beginning of the camera
            FileInfo[] l_arfiSourceFiles = p_diSource.GetFiles();

            foreach (FileInfo l_fiSourceFileInfo in l_arfiSourceFiles)
            {
                // Only files written at or after the camera start time are taken, so the ticks
                // must be on the same UTC tick scale as LastWriteTimeUtc.Ticks; a local-time value
                // would shift the window.
                if (l_fiSourceFileInfo.LastWriteTimeUtc.Ticks >= p_lCameraStartedTicks)
                {
                    // Only pictures are taken: a video or another file that does not decode as an
                    // image stays in the gallery.
                    Android.Graphics.BitmapFactory.Options l_boBounds = new Android.Graphics.BitmapFactory.Options
                    {
                        InJustDecodeBounds = true
                    };
                    _ = Android.Graphics.BitmapFactory.DecodeFile(l_fiSourceFileInfo.FullName, l_boBounds);
                    if (l_boBounds.OutWidth <= 0)
                    {
                        continue;
                    }

                    // A failed move returns null; the resize then returns false on the null path,
                    // so the file is left out of the result rather than failing the whole folder.
                    string l_strDestFilePath = await MoveFileAsync(l_fiSourceFileInfo, p_diDestination.FullName);

                    // Assumption, as source files were taken with camera, they are JPEG
                    try
                    {
                        bool l_bResizeDone = await ResizeJpegFileAsync(l_strDestFilePath, p_nMaxSide, p_nQuality);

                        if (l_bResizeDone)
                        {
                            l_arstrResult.Add(l_strDestFilePath);
                        }
                    }
                    catch (Exception p_exError)
                    {
                        // Do nothing.
                        _ = p_exError;
                    }
                }
            }

            // Recursion on sub folders. An error there (e.g. an unreadable sub folder) ends only
            // this walk, so the pictures already moved stay in the result.
            try
            {
                DirectoryInfo[] l_diSnatchSubDirs = p_diSource.GetDirectories();

                foreach (DirectoryInfo l_diSnatchSubDir in l_diSnatchSubDirs)
                {
                    IEnumerable<string> l_arstrSubFolderSnatchResult = await SnatchPicturesAsync(l_diSnatchSubDir, p_diDestination, p_lCameraStartedTicks, p_nMaxSide, p_nQuality);
                    l_arstrResult.AddRange(l_arstrSubFolderSnatchResult);
                }
            }
            catch (Exception p_exError)
            {
                // Do nothing
                _ = p_exError;
            }

            return l_arstrResult;
        }
        #endregion

        #region Resize

        /// <summary>
        /// Calculates the size the file must be once decoded for optimizing the final size.
        /// </summary>
        /// <param name="p_boOptions">Options dedicated to decoding.</param>
        /// <param name="p_nRequiredWidth">Required width.</param>
        /// <param name="p_nRequiredHeight">Required height.</param>
        /// <returns>Returns the size the file must be once decoded.</returns>
        private int CalculateInSampleSize(Android.Graphics.BitmapFactory.Options p_boOptions, int p_nRequiredWidth, int p_nRequiredHeight)
        {
            int l_nImageHeight = p_boOptions.OutHeight;
            int l_nImageWidth = p_boOptions.OutWidth;

            int l_nInSampleSize = 1;
            // An image already no larger than the target on both sides is decoded at full size,
            // with a sample size of 1.
            if (l_nImageHeight > p_nRequiredHeight
              || l_nImageWidth > p_nRequiredWidth)
            {
                int l_nHalfHeight = l_nImageHeight / 2;
                int l_nHalfWidth = l_nImageWidth / 2;

                // The sample size doubles while both halved sides still reach the target, so the
                // decoded image never drops below the requested size. Example: 4000x3000 with a
                // target of 1000x750 gives 1, 2, then 4, because 2000/2=1000 and 1500/2=750 both
                // still match.
                while ((l_nHalfHeight / l_nInSampleSize) >= p_nRequiredHeight
                    && (l_nHalfWidth / l_nInSampleSize) >= p_nRequiredWidth)
                {
                    l_nInSampleSize *= 2;
                }
            }

            return l_nInSampleSize;
        }

        /// <summary>
        /// [<see cref="CameraService.ResizeJpegFileAsync"/>] <br/>
        /// Resizes a picture file, overwriting it with a file of smaller quality.
        /// Supports only picture with JPEG format.
        /// </summary>
        /// <param name="p_strFilePath">The file path of the picture to resize. Quality must be in the JPEG format.</param>
        /// <param name="p_nMaxSide">The biggest side of the scaled picture.</param>
        /// <param name="p_nQuality">The picture quality from 1 to 100, using JPEG compression.</param>
        /// <returns>
        /// Returns true if operation succeed. False otherwise.
        /// </returns>
        private async Task<bool> ResizeJpegFileAsync(string p_strFilePath, int p_nMaxSide, int p_nQuality)
        {
            // Safe control of input arguments
            if (string.IsNullOrWhiteSpace(p_strFilePath))
            {
                return false;
            }

            if (!File.Exists(p_strFilePath))
            {
                return false;
            }

            Android.Graphics.BitmapFactory.Options l_boOptions = new Android.Graphics.BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            try
            {
                _ = await Android.Graphics.BitmapFactory.DecodeFileAsync(p_strFilePath, l_boOptions);
            }
            catch (Exception p_exError)
            {
                // Do nothing
                _ = p_exError;
                return false;
            }

            // The longer side is compared with the maximum, so the scaling below works the same
            // for portrait and landscape photos.
            int l_nMaxSide = Math.Max(l_boOptions.OutWidth, l_boOptions.OutHeight);

            int l_nResultWidth = l_boOptions.OutWidth;
            int l_nResultHeight = l_boOptions.OutHeight;

            if (l_nMaxSide > p_nMaxSide)
            {
                double l_dbRatio = p_nMaxSide / (double)l_nMaxSide;
                l_nResultWidth = (int)(l_nResultWidth * l_dbRatio);
                l_nResultHeight = (int)(l_nResultHeight * l_dbRatio);
            }

            try
            {
                // The EXIF pixel dimensions are written with the scaled size before the image is
                // recompressed. A failure here is ignored and does not stop the resize.
                Android.Media.ExifInterface l_eiImage = new Android.Media.ExifInterface(p_strFilePath);

                l_eiImage?.SetAttribute("PixelXDimension", Java.Lang.Integer.ToString(l_nResultWidth));
                l_eiImage?.SetAttribute("PixelYDimension", Java.Lang.Integer.ToString(l_nResultHeight));

                l_eiImage?.SaveAttributes();
            }
            catch (Exception p_exError)
            {
                // Do nothing.
                _ = p_exError;
            }

            // Sampling is worked out against the target size, so the decoded bitmap is only
            // reduced by a power of two; it is then scaled to the target size before Compress.
            l_boOptions.InSampleSize = CalculateInSampleSize(l_boOptions, l_nResultWidth, l_nResultHeight);
            l_boOptions.InJustDecodeBounds = false;

            try
            {
                using (Android.Graphics.Bitmap l_bmpOriginal = Android.Graphics.BitmapFactory.DecodeFile(p_strFilePath, l_boOptions))
                using (Android.Graphics.Bitmap l_bmpResult = Android.Graphics.Bitmap.CreateScaledBitmap(l_bmpOriginal, l_nResultWidth, l_nResultHeight, true))
                {
                    using (FileStream l_fsResult = File.Open(p_strFilePath, FileMode.Open, FileAccess.ReadWrite))
                    {
                        l_bmpResult.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, p_nQuality, l_fsResult);
                        // Compress writes over the start of the existing file without shrinking
                        // it, so the length is cut at the write position; otherwise a smaller JPEG
                        // would keep trailing bytes of the old, larger one.
                        l_fsResult.SetLength(l_fsResult.Position);
                    }

                    l_bmpOriginal.Recycle();
                    GC.Collect();
                }
            }
            catch (Exception p_exError)
            {
                // Do nothing
                _ = p_exError;
                return false;
            }

            return true;
        }
        #endregion
        #endregion
    }
}
