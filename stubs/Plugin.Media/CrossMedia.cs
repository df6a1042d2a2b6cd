// Stand-in for Plugin.Media.CrossMedia and its media implementation (Xam.Plugin.Media package): a plain device whose camera
// and gallery hand out, one by one and sorted by name, the images of folders the host names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Access to the device's media.
    /// </summary>
    public static class CrossMedia
    {
        /// <summary>
        /// Stub-only: folder whose images the camera "takes".
        /// </summary>
        public static string CameraFolderPath { get; set; }

        /// <summary>
        /// Stub-only: folder whose images the gallery offers.
        /// </summary>
        public static string GalleryFolderPath { get; set; }

        /// <summary>
        /// The device's media.
        /// </summary>
        public static FolderMedia Current { get; } = new FolderMedia();
    }

    /// <summary>
    /// Camera and gallery of the plain device.
    /// </summary>
    public class FolderMedia
    {
        #region Fields

        private static readonly string[] m_arstrImageExtensions = { ".jpg", ".jpeg", ".png" };
        private readonly HashSet<string> m_hsHandedOut = new HashSet<string>();

        #endregion

        #region Media

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;

        /// <summary>
        /// Copy of the camera folder's next image into a new file, null when there is none.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(TakeNext(CrossMedia.CameraFolderPath));

        /// <summary>
        /// Copy of the gallery folder's next image (the picked one), null when there is none.
        /// </summary>
        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options)
        {
            MediaFile l_mfPicked = TakeNext(CrossMedia.GalleryFolderPath);
            return Task.FromResult(l_mfPicked == null ? null : new List<MediaFile> { l_mfPicked });
        }

        #endregion

        #region TakeNext

        private MediaFile TakeNext(string p_strFolderPath)
        {
            string l_strSource = Directory.GetFiles(p_strFolderPath)
                .Where((X) => m_arstrImageExtensions.Contains(Path.GetExtension(X).ToLowerInvariant()))
                .OrderBy((X) => Path.GetFileName(X), StringComparer.Ordinal)
                .FirstOrDefault((X) => !m_hsHandedOut.Contains(X));
            if (l_strSource == null)
            {
                return null;
            }
            m_hsHandedOut.Add(l_strSource);

            string l_strFolder = Path.Combine(Path.GetTempPath(), "Plugin.Media");
            Directory.CreateDirectory(l_strFolder);
            string l_strTarget = Path.Combine(l_strFolder, Guid.NewGuid().ToString("N") + Path.GetExtension(l_strSource));
            File.Copy(l_strSource, l_strTarget);
            return new MediaFile(l_strTarget);
        }

        #endregion
    }
}
