// Stands in for Android.Graphics.BitmapFactory (Mono.Android), decoding with SkiaSharp.
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Decodes encoded images. Undecodable data gives null, with OutWidth/OutHeight -1.
    /// </summary>
    public static class BitmapFactory
    {
        public class Options
        {
            /// <summary>
            /// Only the size is read into OutWidth/OutHeight; no bitmap is returned.
            /// </summary>
            public bool InJustDecodeBounds { get; set; }

            /// <summary>
            /// Keeps one pixel in this many along each side (rounded down to a power of 2).
            /// </summary>
            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return Decode(data, offset, length, null);
        }

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options opts)
        {
            return Task.Run(() => Decode(data, offset, length, opts));
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            // A missing or unreadable file throws here, while Android's decodeFile returns null.
            byte[] l_arbData = File.ReadAllBytes(pathName);
            return Decode(l_arbData, 0, l_arbData.Length, opts);
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts)
        {
            return Task.Run(() => DecodeFile(pathName, opts));
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream @is, Rect outPadding, Options opts)
        {
            // The stream is read on the calling thread before the task starts, while Xamarin's
            // DecodeStreamAsync reads it inside the task.
            MemoryStream l_msData = new MemoryStream();
            @is.CopyTo(l_msData);
            byte[] l_arbData = l_msData.ToArray();
            return Task.Run(() => Decode(l_arbData, 0, l_arbData.Length, opts));
        }

        private static Bitmap Decode(byte[] p_arbData, int p_nOffset, int p_nLength, Options p_boOptions)
        {
            byte[] l_arbEncoded = new byte[p_nLength];
            System.Array.Copy(p_arbData, p_nOffset, l_arbEncoded, 0, p_nLength);
            using (SKData l_skdData = SKData.CreateCopy(l_arbEncoded))
            using (SKCodec l_skcCodec = SKCodec.Create(l_skdData))
            {
                if (p_boOptions != null)
                {
                    p_boOptions.OutWidth = l_skcCodec?.Info.Width ?? -1;
                    p_boOptions.OutHeight = l_skcCodec?.Info.Height ?? -1;
                    if (p_boOptions.InJustDecodeBounds)
                    {
                        return null;
                    }
                }

                if (l_skcCodec == null)
                {
                    return null;
                }

                SKBitmap l_skbImage = SKBitmap.Decode(l_skcCodec);
                int l_nSample = 1;
                while (p_boOptions != null && l_nSample * 2 <= p_boOptions.InSampleSize)
                {
                    l_nSample *= 2;
                }

                if (l_nSample > 1)
                {
                    SKBitmap l_skbSampled = l_skbImage.Resize(new SKImageInfo(l_skbImage.Width / l_nSample, l_skbImage.Height / l_nSample), SKFilterQuality.Medium);
                    l_skbImage.Dispose();
                    l_skbImage = l_skbSampled;
                }

                return new Bitmap(l_skbImage);
            }
        }
    }
}
