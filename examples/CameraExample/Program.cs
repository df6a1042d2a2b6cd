/*
 * Exercises the camera service against a fresh temporary folder tree. One JPEG is backdated before
 * the camera start and three are written after it. The service then moves the newer ones into an
 * app folder, and each result is printed with its size. The program also resizes an in-memory JPEG
 * by width, tries bytes that are no image, and deletes the whole tree at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using WELRINEX.Camera;
using WELRINEX.Camera.Droid;

namespace CameraExample
{
    /// <summary>
    /// Takes "photos" into the phone's DCIM/Pictures folders, snatches them and resizes one.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Builds a test JPEG in memory: a blue background with a centred orange disc whose radius
        /// is a third of the height (1000 px for 4000x3000).
        /// </summary>
        private static byte[] MakeJpeg(int p_nWidth, int p_nHeight)
        {
            using (SKBitmap l_skbImage = new SKBitmap(p_nWidth, p_nHeight))
            using (SKCanvas l_skcCanvas = new SKCanvas(l_skbImage))
            {
                l_skcCanvas.Clear(SKColors.SteelBlue);
                l_skcCanvas.DrawCircle(p_nWidth / 2, p_nHeight / 2, p_nHeight / 3, new SKPaint { Color = SKColors.Orange });
                return l_skbImage.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
            }
        }

        /// <summary>
        /// Reads the file header through the codec to get the real pixel dimensions, and takes the
        /// byte count from the file on disk.
        /// </summary>
        private static string Describe(string p_strPath)
        {
            using (SKCodec l_skcCodec = SKCodec.Create(p_strPath))
            {
                return string.Format("{0} {1}x{2} {3} bytes", Path.GetFileName(p_strPath), l_skcCodec.Info.Width, l_skcCodec.Info.Height, new FileInfo(p_strPath).Length);
            }
        }

        public static void Main()
        {
            // A GUID in N format adds 32 hex digits, so each run gets its own root.
            string l_strRoot = Path.Combine(Path.GetTempPath(), "CameraExample-" + Guid.NewGuid().ToString("N"));
            Android.OS.Environment.ExternalStorageRootPath = Path.Combine(l_strRoot, "sdcard");
            string l_strDcim = Path.Combine(Android.OS.Environment.ExternalStorageRootPath, "DCIM", "Camera");
            string l_strPictures = Path.Combine(Android.OS.Environment.ExternalStorageRootPath, "Pictures");
            Directory.CreateDirectory(l_strDcim);
            Directory.CreateDirectory(l_strPictures);

            // A photo from before the camera start stays where it is.
            File.WriteAllBytes(Path.Combine(l_strDcim, "OLD.jpg"), MakeJpeg(800, 600));
            // Backdating by an hour places this file well before the start mark taken below.
            File.SetLastWriteTimeUtc(Path.Combine(l_strDcim, "OLD.jpg"), DateTime.UtcNow.AddHours(-1));

            ICameraService l_csCamera = new CameraService();
            // The mark is taken before StartCamera, so every file written afterwards is newer than
            // it.
            long l_lStart = DateTime.UtcNow.AddSeconds(-1).Ticks; // file times lag the clock by a few ms
            l_csCamera.StartCamera();
            foreach (Android.Content.Intent l_itIntent in Android.App.Application.Context.StartedActivities)
            {
                Console.WriteLine("Started: {0} flags {1}", l_itIntent.Action, l_itIntent.Flags);
            }

            File.WriteAllBytes(Path.Combine(l_strDcim, "IMG_1.jpg"), MakeJpeg(4000, 3000));
            File.WriteAllBytes(Path.Combine(l_strPictures, "IMG_1.jpg"), MakeJpeg(1200, 1600));
            File.WriteAllBytes(Path.Combine(l_strPictures, "IMG_2.jpg"), MakeJpeg(640, 480));

            string l_strDestination = Path.Combine(l_strRoot, "app", "Pictures");
            // With a 1600 px limit at quality 80, the 4000x3000 and 1200x1600 pictures reach or
            // exceed the limit, and the 640x480 one does not.
            List<string> l_arstrSnatched = l_csCamera.SnatchPicturesAsync(l_lStart, l_strDestination, 1600, 80).GetAwaiter().GetResult();
            Console.WriteLine("Snatched {0} picture(s) into {1}:", l_arstrSnatched.Count, l_strDestination);
            foreach (string l_strPath in l_arstrSnatched)
            {
                Console.WriteLine("  " + Describe(l_strPath));
            }
            Console.WriteLine("Left in DCIM: {0}", string.Join(", ", Directory.GetFiles(l_strDcim, "*", SearchOption.AllDirectories)));
            Console.WriteLine("Gallery rows deleted: {0}", Android.App.Application.Context.ContentResolver.DeletedRows.Count);

            byte[] l_arbJpeg = MakeJpeg(3000, 2000);
            // ResizeType.Width compares the 3000 px width, not the longer side, with the 1000 px
            // limit.
            byte[] l_arbResized = l_csCamera.ResizeJpegPictureAsync(l_arbJpeg, ResizeType.Width, 1000, 70).GetAwaiter().GetResult();
            SKImageInfo l_siiResized = SKBitmap.DecodeBounds(l_arbResized);
            Console.WriteLine("Resized 3000x2000 ({0} bytes) to {1}x{2} ({3} bytes)", l_arbJpeg.Length, l_siiResized.Width, l_siiResized.Height, l_arbResized.Length);
            // Three bytes that are no JPEG exercise the null result the interface documents for a
            // resize it cannot carry out.
            Console.WriteLine("Resize of non-image bytes: {0}", l_csCamera.ResizeJpegPictureAsync(new byte[] { 1, 2, 3 }, ResizeType.Both, 1000, 70).GetAwaiter().GetResult() == null ? "null" : "bytes");

            Directory.Delete(l_strRoot, true);
        }
    }
}
