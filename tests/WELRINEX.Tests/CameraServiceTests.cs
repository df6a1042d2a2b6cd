/*
 * Tests CameraService against a private storage root: each test instance makes a unique temporary
 * folder, sets it as Android's external storage root and deletes it in Dispose. Jpeg makes orange
 * JPEGs of a chosen size, Photo writes one at a path under the root, and Size reads dimensions
 * from the header only. The tests cover starting the camera, moving newly written JPEGs from DCIM
 * and Pictures into a destination folder with resizing, how name clashes are resolved, which files
 * are left alone, and which side a resize compares.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using WELRINEX.Camera;
using WELRINEX.Camera.Droid;
using Xunit;

namespace WELRINEX.Tests
{
    /// <summary>
    /// CameraService on a storage root in a temporary folder.
    /// </summary>
    public class CameraServiceTests : IDisposable
    {
        /// <summary>
        /// The "N" format has no dashes; xUnit builds a new instance for each test, so every test
        /// gets its own root.
        /// </summary>
        private readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "WelrinexCam-" + Guid.NewGuid().ToString("N"));
        private readonly CameraService m_csCamera = new CameraService();

        public CameraServiceTests()
        {
            // Set before any picture is written, so the paths Photo builds sit under the service's
            // storage root.
            Android.OS.Environment.ExternalStorageRootPath = this.m_strRoot;
            Directory.CreateDirectory(this.m_strRoot);
        }

        public void Dispose()
        {
            // Recursive, so the pictures and the copies made by the service are removed too.
            Directory.Delete(this.m_strRoot, true);
        }

        private static byte[] Jpeg(int p_nWidth, int p_nHeight)
        {
            using (SKBitmap l_skbImage = new SKBitmap(p_nWidth, p_nHeight))
            {
                l_skbImage.Erase(SKColors.Orange);
                // Encoded at quality 90, so inputs are real JPEGs.
                return l_skbImage.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            }
        }

        /// <summary>
        /// p_strFolder is a file path relative to the root; only its parent folder is created.
        /// </summary>
        private string Photo(string p_strFolder, int p_nWidth, int p_nHeight)
        {
            string l_strPath = Path.Combine(this.m_strRoot, p_strFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(l_strPath));
            File.WriteAllBytes(l_strPath, Jpeg(p_nWidth, p_nHeight));
            return l_strPath;
        }

        private static string Size(string p_strPath)
        {
            // DecodeBounds reads only the header, so no pixels are decoded.
            SKImageInfo l_siiInfo = SKBitmap.DecodeBounds(p_strPath);
            return l_siiInfo.Width + "x" + l_siiInfo.Height;
        }

        [Fact]
        public async Task CameraJob_StartsCameraSnatchesAndResizes()
        {
            long l_lStart = DateTime.UtcNow.AddSeconds(-1).Ticks; // file times lag the clock by a few ms
            this.m_csCamera.StartCamera();
            // ^1 takes the most recently started activity.
            Android.Content.Intent l_itStarted = Android.App.Application.Context.StartedActivities[^1];
            Assert.Equal("android.media.action.STILL_IMAGE_CAMERA", l_itStarted.Action);
            Assert.Equal(Android.Content.ActivityFlags.NewTask, l_itStarted.Flags);

            string l_strSource = this.Photo("DCIM/Camera/IMG.jpg", 4000, 3000);
            this.Photo("Pictures/P.jpg", 300, 200);
            string l_strDest = Path.Combine(this.m_strRoot, "app");
            // Pictures written after l_lStart are moved, with the longest side capped at 1600 and
            // quality 80.
            var l_arstrMoved = await this.m_csCamera.SnatchPicturesAsync(l_lStart, l_strDest, 1600, 80);

            // Results come in this order: the DCIM picture first, then the one from Pictures.
            Assert.Equal(new[] { Path.Combine(l_strDest, "IMG.jpg"), Path.Combine(l_strDest, "P.jpg") }, l_arstrMoved);
            // 4000x3000 scaled by 1600/4000 gives 1600x1200, while 300x200 is already small enough
            // and keeps its size.
            Assert.Equal("1600x1200", Size(l_arstrMoved[0]));
            Assert.Equal("300x200", Size(l_arstrMoved[1]));
            Assert.False(File.Exists(l_strSource));
            // The source is removed from disk and also deleted through the content resolver.
            Assert.Contains(l_strSource, Android.App.Application.Context.ContentResolver.DeletedRows);

            byte[] l_arbResized = await this.m_csCamera.ResizeJpegPictureAsync(Jpeg(3000, 2000), ResizeType.Both, 1500, 70);
            // With Both, 3000x2000 and a limit of 1500 scale by one half, giving 1500x1000.
            Assert.Equal(new SKSizeI(1500, 1000), SKBitmap.DecodeBounds(l_arbResized).Size);
            // Bytes that are not an image give null.
            Assert.Null(await this.m_csCamera.ResizeJpegPictureAsync(new byte[] { 1, 2, 3 }, ResizeType.Both, 1500, 70));
        }

        [Fact]
        public async Task Resize_ComparesTheChosenSideOnly()
        {
            byte[] l_arbJpeg = Jpeg(3000, 2000);
            byte[] l_arbByHeight = await this.m_csCamera.ResizeJpegPictureAsync(l_arbJpeg, ResizeType.Height, 1000, 70);
            // Height mode compares only the 2000 height: scaling it to 1000 halves the 3000 width
            // to 1500.
            Assert.Equal(new SKSizeI(1500, 1000), SKBitmap.DecodeBounds(l_arbByHeight).Size);
            // 3000 wide with a maximum of 3000: no scaling.
            byte[] l_arbByWidth = await this.m_csCamera.ResizeJpegPictureAsync(l_arbJpeg, ResizeType.Width, 3000, 70);
            Assert.Equal(new SKSizeI(3000, 2000), SKBitmap.DecodeBounds(l_arbByWidth).Size);
        }

        [Fact]
        public async Task Snatch_GivesUniqueNamesAndLeavesOlderFiles()
        {
            string l_strOld = this.Photo("DCIM/OLD.jpg", 100, 100);
            // Dated five minutes before l_lStart, so it is older than the window.
            File.SetLastWriteTimeUtc(l_strOld, DateTime.UtcNow.AddMinutes(-5));
            long l_lStart = DateTime.UtcNow.AddSeconds(-1).Ticks; // file times lag the clock by a few ms
            this.Photo("DCIM/A.jpg", 100, 100);
            this.Photo("DCIM/Sub/A.jpg", 100, 100);
            this.Photo("Pictures/A.jpg", 100, 100);
            string l_strDest = Path.Combine(this.m_strRoot, "app");

            var l_arstrMoved = await this.m_csCamera.SnatchPicturesAsync(l_lStart, l_strDest, 1600, 80);

            // Clashing names get a two-digit counter starting at 00, in the order DCIM/A,
            // DCIM/Sub/A, Pictures/A.
            Assert.Equal(new[] { "A.jpg", "A(00).jpg", "A(01).jpg" }, l_arstrMoved.ConvertAll(Path.GetFileName));
            // The older picture is left in DCIM.
            Assert.True(File.Exists(l_strOld));
        }

        [Fact]
        public async Task Snatch_LeavesOtherFilesAndKeepsMovedPicturesWhenASubFolderFails()
        {
            long l_lStart = DateTime.UtcNow.AddSeconds(-1).Ticks; // file times lag the clock by a few ms
            this.Photo("DCIM/A.jpg", 100, 100);
            string l_strVideo = Path.Combine(this.m_strRoot, "DCIM", "VID.mp4");
            // A non-JPEG file named .mp4, which must stay in place.
            File.WriteAllBytes(l_strVideo, new byte[] { 0, 0, 0, 0x18, 0x66, 0x74, 0x79, 0x70 });
            // A sub folder linked to its parent: the walk fails once the path has too many links
            Directory.CreateSymbolicLink(Path.Combine(this.m_strRoot, "DCIM", "Loop"), Path.Combine(this.m_strRoot, "DCIM"));

            var l_arstrMoved = await this.m_csCamera.SnatchPicturesAsync(l_lStart, Path.Combine(this.m_strRoot, "app"), 1600, 80);

            // The picture found before the failing sub folder is still moved and returned.
            Assert.Equal(new[] { "A.jpg" }, l_arstrMoved.ConvertAll(Path.GetFileName));
            Assert.True(File.Exists(l_strVideo));
        }
    }
}
