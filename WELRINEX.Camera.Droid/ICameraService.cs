using System.Collections.Generic;
using System.Threading.Tasks;

namespace WELRINEX.Camera
{
    /// <summary>
    /// [<see cref="ICameraService"/>]
    /// Camera access for the Xamarin.Forms application: starts the camera, retrieves the pictures
    /// taken since then and resizes JPEG pictures.
    /// </summary>
    public interface ICameraService
    {
        /// <summary>
        /// Launches the default camera.
        /// </summary>
        void StartCamera();

        /// <summary>
        /// Moves the pictures taken since the given UTC ticks to the destination folder, scaled and saved as JPEG.
        /// </summary>
        /// <returns>The new paths of the moved pictures.</returns>
        Task<List<string>> SnatchPicturesAsync(long p_lNewerThanTicks, string p_strDestFolderPath, int p_nMaxSide, int p_nQuality);

        /// <summary>
        /// Resizes JPEG picture data. Returns null if unable to carry out the operation.
        /// </summary>
        Task<byte[]> ResizeJpegPictureAsync(byte[] p_arbData, ResizeType p_rtResizeType, int p_nMaxSide, int p_nQuality);
    }
}
