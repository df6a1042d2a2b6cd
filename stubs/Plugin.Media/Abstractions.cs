// Stand-in for Plugin.Media.Abstractions (Xam.Plugin.Media package): the media interface, its
// options and the media file, as TeldaVel's PicturesManager calls them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// How a picture is sized.
    /// </summary>
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    /// <summary>
    /// Options of a picture taken with the camera.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public int? MaxWidthHeight { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    /// <summary>
    /// Options of pictures picked in the gallery.
    /// </summary>
    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;

        public int? MaxWidthHeight { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public bool SaveMetaData { get; set; } = true;
    }

    /// <summary>
    /// A picture file handed out by the camera or the gallery.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string p_strPath)
        {
            Path = p_strPath;
        }

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string Path { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The device's camera and gallery.
    /// </summary>
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options);
    }
}
