using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using SkiaSharp;
using Svg.Skia;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeldaVel.Views.Converters
{
	/// <summary>
	/// Convert an SVG resource name to an image source
	/// </summary>
	public class SVGResourceNameToImageSourceConverter : IValueConverter
	{

		public const string InvertString = "[Invert]";
		/// <param name="p_strSVGResourceName">SVG resource name</param>
		/// <param name="p_objParameter">The parameter is used to define the svg image dimensions. For example  if the size is 100. The bitmap height witll be 100 * Display density</param>
		public static ImageSource GetImageSource(string p_strSVGResourceName , Object p_objParameter)
		{
			// Requires the application resources to hold this converter under the key
			// "SVGToImageSourceConverter"; otherwise the lookup or cast throws.
			return (ImageSource)((SVGResourceNameToImageSourceConverter)Application.Current.Resources["SVGToImageSourceConverter"])
				.Convert(p_strSVGResourceName, 
				         typeof(ImageSource), 
				         p_objParameter, 
				         System.Threading.Thread.CurrentThread.CurrentUICulture);
		}
		/// <summary>
		/// Convert Svg Resource name to Image source
		/// The ResourceName should be in namespace/Views/Images.xxx.svg
		/// To invert tthe color just add the [Invert] token
		/// For example: close[Invert]
		/// 
		/// </summary>
		public object Convert(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
		{

			if(p_objValue == null)
			{
				return null;
			}
			
			Assembly l_asmAssembly = typeof(SVGResourceNameToImageSourceConverter).Assembly;
			string l_strNamespace = l_asmAssembly.GetName().Name;
			string l_strResourceName = System.Convert.ToString(p_objValue,CultureInfo.InvariantCulture);		
			
			// The token can sit anywhere in the name and every occurrence is removed, so
			// "close[Invert]" loads "close" inverted.
			bool bInvert = l_strResourceName.Contains(InvertString);
			
			if(bInvert)
			{
				l_strResourceName = l_strResourceName.Replace(InvertString,string.Empty);
			}
			
			// Example: assembly "TeldaVel" and name "close" give
			// "TeldaVel.Views.Images.close.svg".
			string l_strResourcePath = string.Format("{0}.Views.Images.{1}.svg",l_strNamespace,l_strResourceName);
			
			int? l_iHeight = null;
			if(p_objParameter != null )
			{
				// An OnPlatform size uses its Default unless an entry lists the running platform;
				// the last matching entry wins.
				if(p_objParameter is OnPlatform<double> l_opParameter)
				{
					l_iHeight = System.Convert.ToInt32(l_opParameter.Default,CultureInfo.InvariantCulture);
					foreach(On l_onPlatform in l_opParameter.Platforms)
					{
						if(l_onPlatform.Platform.Contains(Device.RuntimePlatform))
						{
							l_iHeight = System.Convert.ToInt32(l_onPlatform.Value,CultureInfo.InvariantCulture);

						}
					}
				}else
				{
					l_iHeight = System.Convert.ToInt32(p_objParameter,CultureInfo.InvariantCulture);
				}
				
				// Converts the size to pixels, e.g. 24 at density 3 gives 72 pixels tall.
				l_iHeight = (int)(l_iHeight.Value * DeviceDisplay.MainDisplayInfo.Density);
			}
			
			SKSvg l_svgImage = new SKSvg();
			// An unknown resource name gives a null stream here.
			using(Stream l_stmSVG = l_asmAssembly.GetManifestResourceStream(l_strResourcePath))
			{
				l_svgImage.Load(l_stmSVG);
			}
			
			float l_fHeight = l_svgImage.Picture.CullRect.Height;
			
			float l_fWidth = l_svgImage.Picture.CullRect.Width;
			
			SKMatrix l_skmvScaleMatrix = SKMatrix.MakeScale(1,1);
			
			if(l_iHeight.HasValue)
			{
				// Scales both axes by the same factor so the aspect ratio is kept; only the height
				// is fixed.
				float l_fScale = l_iHeight.Value/l_svgImage.Picture.CullRect.Height;
				
				l_skmvScaleMatrix = SKMatrix.MakeScale(l_fScale,l_fScale);
				
				l_fHeight *= l_fScale;
				l_fWidth *= l_fScale;
			}
			
			SKColorFilter l_skcfColorFilter = null;
			
			if(bInvert)
			{
				l_skcfColorFilter= SKColorFilter.CreateHighContrast(false,SKHighContrastConfigInvertStyle.InvertBrightness,0);
			}
			
			
			// Sizes truncate toward zero, so a picture of 10.6 by 20.9 gives a 10 by 20 bitmap.
			SKBitmap l_skbimSVGBitmap = new SKBitmap((int)l_fWidth,(int)l_fHeight,false);
			SKCanvas l_skcvCanvas = new SKCanvas(l_skbimSVGBitmap);
			l_skcvCanvas.Clear(SKColors.Transparent);
			
			SKPaint l_skpPaint = new SKPaint();
			l_skpPaint.ColorFilter = l_skcfColorFilter;
			
			l_skcvCanvas.DrawPicture(l_svgImage.Picture,ref l_skmvScaleMatrix,l_skpPaint);
			
			SKImage l_siImage = SKImage.FromBitmap(l_skbimSVGBitmap);
			
			// The image holds its own copy of the pixels, so the drawing objects are released.
			l_skcvCanvas.Dispose();
			l_skpPaint.Dispose();
			l_skcfColorFilter?.Dispose();
			l_skbimSVGBitmap.Dispose();
			l_svgImage.Dispose();
			
			// Every stream request re-encodes the same image, so the source can be read more than
			// once.
			return ImageSource.FromStream(()=>
			{
				return l_siImage.Encode().AsStream();
			});
		}
		public object ConvertBack(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
		{
			throw new NotSupportedException();
		}
	}
}
