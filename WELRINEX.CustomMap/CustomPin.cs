/*
 * Extends the map pin with an icon held as PNG bytes, an icon name, and events that report label,
 * icon, position and deletion changes. Icons come either as ready bytes or as SVG text, which can
 * have placeholder strings replaced before SkiaSharp renders it to a PNG sized in device pixels.
 * Setters compare against the current value so events fire only on a change, and SetLocation
 * ignores moves smaller than a millionth of a degree in both coordinates. Delete only raises
 * Deleted, leaving any removal to its handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using SkiaSharp;
using Svg.Skia;
using System.Collections.Generic;

namespace WELRINEX.CustomMap
{
    public class CustomPin : Pin
    {
        public event EventHandler LabelChanged;
        public event EventHandler IconImageChanged;
        public event EventHandler PositionChanged;
        public event EventHandler Deleted;
        /// <summary>
        /// Shared by all pins and read on the first SVG render; later renders reuse the cached
        /// value.
        /// </summary>
        private static float? m_fScreenDensity;

        private byte[] m_arbImage = null;

        /// <summary>
        /// Compared by reference: assigning the same array instance raises nothing, while a new
        /// array with identical bytes still raises IconImageChanged.
        /// </summary>
        public byte[] IconImage
        {
            get
            {
                return this.m_arbImage;
            }
            private set
            {
                if (this.m_arbImage == value)
                {
                    return;
                }

                Trace.WriteLine(string.Format("Icon image set to {0} byte(s)", value?.Length ?? 0));
                this.m_arbImage = value;
                this.IconImageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private string m_strIconImageName = null;

        /// <summary>
        /// Changing the name raises no event of its own; each setter path in this class assigns the
        /// name before the image, so IconImageChanged handlers see the matching name.
        /// </summary>
        public string IconName
        {
            get
            {
                return this.m_strIconImageName;
            }
            private set
            {
                if (this.m_strIconImageName == value)
                {
                    return;
                }

                Trace.WriteLine("Icon name set to [" + value + "]");
                this.m_strIconImageName = value;
            }
        }

        /// <summary>
        /// Stored for callers; nothing in this class reads LinkedMapIcon or Tag.
        /// </summary>
        public object LinkedMapIcon { get; set; }
        public object Tag { get; set; }

        public CustomPin() : base() { this.Label = string.Empty; }

        public void SetIconImage(byte[] p_arbImage, string p_strName)
        {
            this.IconName = p_strName;
            this.IconImage = p_arbImage;
        }

        /// <summary>
        /// Applies each replacement to the whole SVG text in the dictionary's enumeration order, so
        /// a later key can match text produced by an earlier value, then encodes with
        /// Encoding.Default and renders through the byte overload.
        /// </summary>
        public void SetSvgIconImage(string p_strSVG, int p_nSize, string p_strName, IReadOnlyDictionary<string, string> p_dicReplacements = null)
        {
            StringBuilder sbSVG = new StringBuilder(p_strSVG);

            if (p_dicReplacements != null)
            {
                foreach (var tplReplacement in p_dicReplacements)
                {
                    sbSVG.Replace(tplReplacement.Key, tplReplacement.Value);
                }
            }

            this.SetSvgIconImage(Encoding.Default.GetBytes(sbSVG.ToString()), p_nSize, p_strName);
        }

        /// <summary>
        /// With replacements, the bytes are decoded with Encoding.Default and handed to the string
        /// overload, which re-encodes them and calls back here without replacements to render.
        /// </summary>
        public void SetSvgIconImage(byte[] p_arbSVGResource, int p_nSize, string p_strName, IReadOnlyDictionary<string, string> p_dicReplacements = null)
        {
            if (p_dicReplacements == null)
            {
                this.SetSvgIconImageFromByteArray(p_arbSVGResource, p_nSize, p_strName);
            }
            else
            {
                this.SetSvgIconImage(Encoding.Default.GetString(p_arbSVGResource), p_nSize, p_strName, p_dicReplacements);
            }
        }

        /// <summary>
        /// Example: at (48.0, 11.0), SetLocation(48.0000005, 11.0) changes nothing and raises no
        /// event, while SetLocation(48.00001, 11.0) replaces Position and raises PositionChanged.
        /// </summary>
        public void SetLocation(double p_dLatitude, double p_dLongitude)
        {
            if (this.IsSmallDifference(p_dLatitude, this.Position.Latitude) && this.IsSmallDifference(p_dLongitude, this.Position.Longitude))
            {
                return;
            }

            this.Position = new Position(p_dLatitude, p_dLongitude);
            this.PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only notifies subscribers; this method itself changes no state.
        /// </summary>
        public void Delete() { this.Deleted?.Invoke(this, EventArgs.Empty); }


        #region Overrides

        /// <summary>
        /// Turns changes of the base Label property into LabelChanged; other property names go only
        /// to the base handler.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "Label")
            {
                this.LabelChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
        }

        #endregion

        private bool IsSmallDifference(double p_dValue1, double p_dValue2)
        {
            return Math.Abs(p_dValue1 - p_dValue2) < 0.000001;
        }

        #region SVG

        private void SetSvgIconImageFromByteArray(byte[] p_arbSVGResource, int p_nSize, string p_strName)
        {
            SKSvg svg = new SKSvg();
            using (var ms = new MemoryStream(p_arbSVGResource))
            {
                try
                {
                    svg.Load(ms);
                }
                catch (Exception)
                {

                }

            }

            float fImageHeight = svg.Picture.CullRect.Height;
            float fImageWidth = svg.Picture.CullRect.Width;

            // The factor makes the rendered height p_nSize units and the density turns that into
            // pixels; width uses the same factor to keep the aspect ratio. Example: a 24x24 SVG
            // with size 48 on a density-2 screen gives 48/24*2 = 4 and a 96x96 bitmap.
            float fScaleFactor = p_nSize / svg.Picture.CullRect.Height; // scale icon size

            if (!m_fScreenDensity.HasValue)
            {
                try
                {
                    // If the display info cannot be read, density falls back to 1, so sizes are
                    // taken as pixels.
                    m_fScreenDensity = (float)DeviceDisplay.MainDisplayInfo.Density;
                }
                catch { m_fScreenDensity = 1; }
            }

            fScaleFactor *= m_fScreenDensity.Value;

            var tplMatrix = SKMatrix.MakeScale(fScaleFactor, fScaleFactor);

            fImageHeight = fImageHeight * fScaleFactor;
            fImageWidth = fImageWidth * fScaleFactor;

            // The casts truncate, so a scaled width of 95.9 gives a 95-pixel-wide bitmap.
            using (SKBitmap tplBitmap = new SKBitmap((int)fImageWidth, (int)fImageHeight))
            using (SKCanvas ctx = new SKCanvas(tplBitmap))
            {
                // Cleared to transparent so areas the SVG leaves empty stay see-through in the
                // PNG.
                ctx.Clear(SKColors.Transparent);
                ctx.DrawPicture(svg.Picture, ref tplMatrix);

                using (SKImage skImage = SKImage.FromBitmap(tplBitmap))
                using (SKData pngData = skImage.Encode(SKEncodedImageFormat.Png, 100))
                {
                    // The name is set before the image so IconImageChanged handlers already see
                    // the matching name.
                    this.IconName = p_strName;
                    this.IconImage = pngData.ToArray();
                }
            }
        }

        #endregion
    }
}
