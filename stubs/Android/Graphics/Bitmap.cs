// Stands in for Android.Graphics.Bitmap and Rect (Mono.Android), drawn with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Rect
    {
    }

    /// <summary>
    /// A decoded image that can be written out as JPEG.
    /// </summary>
    public class Bitmap : IDisposable
    {
        public enum CompressFormat
        {
            Jpeg
        }

        public Bitmap(SKBitmap p_skbImage)
        {
            this.SkiaBitmap = p_skbImage;
        }

        /// <summary>
        /// Stand-in only: the pixels.
        /// </summary>
        public SKBitmap SkiaBitmap { get; private set; }

        /// <summary>
        /// A copy of the bitmap at the given size.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.SkiaBitmap.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKData l_skdData = this.SkiaBitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                l_skdData.SaveTo(stream);
            }
            return true;
        }

        public void Recycle()
        {
            this.SkiaBitmap?.Dispose();
            this.SkiaBitmap = null;
        }

        public void Dispose()
        {
            this.Recycle();
        }
    }
}
