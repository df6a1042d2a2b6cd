/*
 * Checks that every SVG image the views and view models name, and every SVG embedded under the
 * images prefix, renders to a non-empty bitmap. The set of names comes from the assembly's
 * manifest, a fixed list, the main menu items and the send-status enum names. Each name goes
 * through the same converter the views use, on the main thread of the started host. The test then
 * checks map pins, whose SVG has a colour placeholder replaced before it renders.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using TeldaVel.ViewModels;
using TeldaVel.Views.Converters;
using WELRINEX.CustomMap;
using Xamarin.Forms;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Images des vues et des view models
    /// </summary>
    public class ImagesTests : HostTest
    {
        [Fact]
        public void EveryImageNameRenders()
        {
            const string c_strPrefix = "TeldaVel.Views.Images.";
            // The Substring removes the prefix and the last four characters, the ".svg" extension,
            // so "TeldaVel.Views.Images.Menu.svg" yields "Menu".
            var l_arstrEmbedded = typeof(App).Assembly.GetManifestResourceNames().Where((X) => X.StartsWith(c_strPrefix) && X.EndsWith(".svg"))
                                                       .Select((X) => X.Substring(c_strPrefix.Length, X.Length - c_strPrefix.Length - 4));
            // Noms des vues (Source=...), des pieds d'activité (ActivityIcon), de la page des paramètres, du menu et des états d'envoi
            var l_arstrUsed = new[] { "Menu", "ZoomAll", "Barcode", "Measurement", "Pictures", "CameraOne", "Delete", "Play", "Download", "SendData", "Upgrade",
                                      "Warning", "Settings", "Eye", "EyeBlind", "Cloud", "OpenPackage", "DeletePackage", "Save", "LoadPackage", "DrawPolesOnMap" }
                .Concat(new MainMenuPopupPageViewModel(null).MenuItems.Select((X) => X.ImageName))
                .Concat(System.Enum.GetNames(typeof(SendDataPageViewModel.TaskStatus)));
            Start();
            WaitUntil(() => WaitForPage<MainPageViewModel>().IsLoaded, "chargée");

            // The union also renders embedded images that nothing names. For a name that is used
            // but not embedded, the Contains check fails and reports that name.
            foreach (var l_strName in l_arstrUsed.Union(l_arstrEmbedded))
            {
                Assert.True(l_arstrEmbedded.Contains(l_strName), l_strName);
                var l_isSource = Host.Main.Invoke(() => SVGResourceNameToImageSourceConverter.GetImageSource(l_strName, Application.Current.Resources["TabIconHeight"]));
                // Stream takes a cancellation token, and default passes none. Result blocks until
                // the stream is ready. The cast fails if the converter returns another kind of
                // source.
                using (var l_sStream = ((StreamImageSource)l_isSource).Stream(default).Result)
                {
                    AssertNotEmpty(SKBitmap.Decode(l_sStream), l_strName);
                }
            }

            // Pions de la carte : couleur du résultat remplacée, sélection
            var l_cpPin = new CustomPin();
            l_cpPin.SetSvgIconImage(Properties.Resources.PoleWithGrounding, 25, "IconGreen", new Dictionary<string, string> { { "{PoleFillColor}", "#267F00" } });
            var l_bmpPole = SKBitmap.Decode(l_cpPin.IconImage);
            AssertNotEmpty(l_bmpPole, l_cpPin.IconName);
            // The placeholder value "#267F00" is the same colour as SKColor(0x26, 0x7F, 0x00), so
            // at least one decoded pixel must show that the replacement took effect.
            Assert.Contains(new SKColor(0x26, 0x7F, 0x00), l_bmpPole.Pixels);
            l_cpPin.SetSvgIconImage(Properties.Resources.PoleSelected, 35, "PoleSelected");
            AssertNotEmpty(SKBitmap.Decode(l_cpPin.IconImage), l_cpPin.IconName);
        }

        private static void AssertNotEmpty(SKBitmap p_bmpImage, string p_strName)
        {
            // If Decode returns null, the null-conditional makes the comparison false, so the
            // assert fails with the image name and does not throw.
            Assert.True(p_bmpImage?.Width > 0 && p_bmpImage.Height > 0, p_strName);
        }
    }
}
