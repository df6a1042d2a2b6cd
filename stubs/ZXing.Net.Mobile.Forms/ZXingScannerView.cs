// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView (ZXing.Net.Mobile.Forms package): the camera
// is a folder the host names; while scanning and analysing, the view decodes the folder's first
// image (by name) with ZXing.Net and reports the text it found.
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// View showing the camera and decoding the barcodes it sees.
    /// </summary>
    public class ZXingScannerView : View
    {
        #region Stub-only settings

        private static readonly string[] m_arstrImageExtensions = { ".jpg", ".jpeg", ".png" };

        /// <summary>
        /// Stub-only: folder whose first image (by name) is what the camera sees.
        /// </summary>
        public static string CameraFolderPath { get; set; }

        #endregion

        #region Bindable properties

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, propertyChanged: OnScanStateChanged);

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true, propertyChanged: OnScanStateChanged);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        /// <summary>
        /// True while the camera runs.
        /// </summary>
        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        /// <summary>
        /// True while the camera's frames are decoded.
        /// </summary>
        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        /// <summary>
        /// Command executed with the decoded barcode.
        /// </summary>
        public ICommand ScanResultCommand
        {
            get { return (ICommand)GetValue(ScanResultCommandProperty); }
            set { SetValue(ScanResultCommandProperty, value); }
        }

        #endregion

        #region Scan

        private static void OnScanStateChanged(BindableObject p_boView, object p_oOldValue, object p_oNewValue)
        {
            var l_zsvView = (ZXingScannerView)p_boView;
            if (!l_zsvView.IsScanning || !l_zsvView.IsAnalyzing)
            {
                return;
            }

            // The camera's frame is reported later, as on the phone: after the page is shown.
            SynchronizationContext.Current.Post((l_oState) => l_zsvView.ScanFrame(), null);
        }

        /// <summary>
        /// Decodes the camera folder's first image and reports the barcode found, if any.
        /// </summary>
        private void ScanFrame()
        {
            if (!IsScanning || !IsAnalyzing)
            {
                return;
            }

            string l_strImagePath = Directory.GetFiles(CameraFolderPath)
                .Where((X) => m_arstrImageExtensions.Contains(Path.GetExtension(X).ToLowerInvariant()))
                .OrderBy((X) => Path.GetFileName(X), System.StringComparer.Ordinal)
                .FirstOrDefault();
            if (l_strImagePath == null)
            {
                return;
            }

            Result l_rResult;
            using (SKBitmap l_bmpFrame = SKBitmap.Decode(l_strImagePath))
            {
                if (l_bmpFrame == null)
                {
                    return;
                }

                using (SKBitmap l_bmpPixels = l_bmpFrame.Copy(SKColorType.Bgra8888))
                {
                    var l_rlsSource = new RGBLuminanceSource(l_bmpPixels.Bytes, l_bmpPixels.Width, l_bmpPixels.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    l_rResult = new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(l_rlsSource);
                }
            }

            if (l_rResult == null)
            {
                return;
            }

            if (ScanResultCommand?.CanExecute(l_rResult) == true)
            {
                ScanResultCommand.Execute(l_rResult);
            }
        }

        #endregion
    }
}
