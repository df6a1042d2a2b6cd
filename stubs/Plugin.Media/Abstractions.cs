// Stand-in for Plugin.Media.Abstractions (Xam.Plugin.Media package): the media options and the
// media file, as TeldaVel's PicturesManager calls them.
using System;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// How a picture is sized.
    /// </summary>
    public enum PhotoSize
    {
        MaxWidthHeight
    }

    /// <summary>
    /// Options of a picture taken with the camera.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; }

        public int? MaxWidthHeight { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    /// <summary>
    /// Options of pictures picked in the gallery.
    /// </summary>
    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }

        public int? MaxWidthHeight { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public bool SaveMetaData { get; set; }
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
}
