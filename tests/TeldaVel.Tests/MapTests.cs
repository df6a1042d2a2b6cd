using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SkiaSharp;
using TeldaVel.Models;
using TeldaVel.ViewModels;
using WELRINEX.CustomMap;
using Xamarin.Forms.Maps;
using Xunit;
using ZXing;

namespace TeldaVel.Tests
{
    /// <summary>
    /// La carte (marqueurs, sélection, zooms, centre) et la recherche par code-barre
    /// </summary>
    public class MapTests : HostTest
    {
        #region Outils

        /// <summary>
        /// Ouvre le package installé par la page d'ouverture (menu, entrée 2)
        /// </summary>
        private MainPageViewModel OpenPackage()
        {
            InstallPackage();
            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded, "chargée");
            Host.Tap("MainMenuCommand");
            WaitForPage<MainMenuPopupPageViewModel>();
            Host.Select("SelectedMenuItem", 2);
            WaitForPage<OpenPackagePageViewModel>();
            Host.Select("SelectedPackageDescription", 0);
            WaitUntil(() => Host.CurrentViewModel == l_mpvmMain && l_mpvmMain.PolePins.Count == 5 && !l_mpvmMain.IsBusy, "package ouvert");
            return l_mpvmMain;
        }

        /// <summary>
        /// Région affichée par la carte
        /// </summary>
        private MapSpan VisibleRegion => Host.Main.Invoke(() => Host.Renderers.Keys.OfType<CustomMap>().Single().VisibleRegion);

        /// <summary>
        /// Pion (non mis en valeur) d'un pied
        /// </summary>
        private static CustomPin PolePin(MainPageViewModel p_mpvmMain, string p_strName)
        {
            return p_mpvmMain.PolePins.Single((X) => X.Label == p_strName && !X.IconName.Contains("Select"));
        }

        /// <summary>
        /// Indique si la région montre la position
        /// </summary>
        private static bool Shows(MapSpan p_msRegion, Position p_pPosition)
        {
            return Math.Abs(p_pPosition.Latitude - p_msRegion.Center.Latitude) <= p_msRegion.LatitudeDegrees / 2
                && Math.Abs(p_pPosition.Longitude - p_msRegion.Center.Longitude) <= p_msRegion.LongitudeDegrees / 2;
        }

        /// <summary>
        /// Met devant l'appareil photo l'image d'un Datamatrix (ou rien)
        /// </summary>
        private void ShowDataMatrix(string p_strText)
        {
            foreach (var l_strFile in Directory.GetFiles(Host.CameraFolder))
            {
                File.Delete(l_strFile);
            }
            if (p_strText == null)
            {
                return;
            }

            var l_pdPixels = new BarcodeWriterPixelData { Format = BarcodeFormat.DATA_MATRIX, Options = { Width = 200, Height = 200, Margin = 4 } }.Write(p_strText);
            using (var l_bmpImage = new SKBitmap(new SKImageInfo(l_pdPixels.Width, l_pdPixels.Height, SKColorType.Bgra8888)))
            using (var l_fsFile = File.Create(Path.Combine(Host.CameraFolder, "code.png")))
            {
                Marshal.Copy(l_pdPixels.Pixels, 0, l_bmpImage.GetPixels(), l_pdPixels.Pixels.Length);
                l_bmpImage.Encode(l_fsFile, SKEncodedImageFormat.Png, 100);
            }
        }

        #endregion

        [Fact]
        public void MarkersSelectionZoomAllAndCentre()
        {
            var l_mpvmMain = OpenPackage();

            // Un marqueur par pied avec coordonnées, couleur de sa dernière mesure
            Assert.Equal(5, Host.GetMarkers(Host.Renderers.Values.OfType<WELRINEX.CustomMap.Android.CustomMapRenderer>().Single()).Count());
            Assert.Equal("P-101 IconGreen, P-102 IconLightGreen, P-103 IconOrange, P-104 IconBlue, P-201 IconWhite",
                string.Join(", ", l_mpvmMain.PolePins.OrderBy((X) => X.Label).Select((X) => X.Label + " " + X.IconName)));

            // Toucher un marqueur sélectionne son pied, toucher un autre déplace la mise en valeur
            foreach (var l_strPole in new[] { "P-101", "P-102" })
            {
                Host.TapMarker(l_strPole);
                WaitUntil(() => l_mpvmMain.SelectedPoleNumber?.EndsWith(l_strPole) == true && l_mpvmMain.PolePins.Count == 6, "sélection " + l_strPole);
                var l_cpHighlight = l_mpvmMain.PolePins.Single((X) => X.IconName.Contains("Select"));
                Assert.Equal(PolePin(l_mpvmMain, l_strPole).Position, l_cpHighlight.Position);
                Assert.All(new[] { l_mpvmMain.SelectedPoleLine, l_mpvmMain.SelectedPoleLabel, l_mpvmMain.SelectedPoleMeasurementDates }, (X) => Assert.False(string.IsNullOrEmpty(X)));
                Assert.True(l_mpvmMain.EditGroundMeasurementCommand.CanExecute(null));
                Assert.Equal(((Pole)PolePin(l_mpvmMain, l_strPole).Tag).ID, Settings.LastSelectedPoleID);
            }

            // Déplacer la carte met à jour la vue et le texte du centre ; chaque zoom la déplace
            for (var l_nMove = 0; l_nMove < 2; l_nMove++)
            {
                Host.MoveMap(46.5 + l_nMove, 7.25);
                WaitUntil(() => l_mpvmMain.MapDisplaySpan.Center.Latitude == 46.5 + l_nMove, "carte déplacée");
                Assert.Equal(string.Format("{0:0.00000}, {1:0.00000}\n{2}°30'00\"00, 07°15'00\"00", 46.5 + l_nMove, 7.25, 46 + l_nMove), l_mpvmMain.MapCenterCoordinates);

                Host.Tap("ZoomAllCommand");
                WaitUntil(() => l_mpvmMain.PolePins.All((X) => Shows(VisibleRegion, X.Position)), "tout zoomer");
                Assert.True(VisibleRegion.Radius.Meters >= 50);
                Assert.Equal(VisibleRegion.Center, l_mpvmMain.MapDisplaySpan.Center);
            }
        }

        [Fact]
        public void ScannedBarcodeSelectsPoleOrShowsNotFound()
        {
            var l_mpvmMain = OpenPackage();

            // Datamatrix d'un pied, avec espaces et zéros en tête : sélection et zoom
            ShowDataMatrix("  000104");
            Host.Tap("FindBarcodeCommand");
            WaitUntil(() => l_mpvmMain.SelectedPoleNumber == "[104] - P-104" && !l_mpvmMain.IsBusy, "pied trouvé");
            WaitUntil(() => VisibleRegion.Radius.Meters <= 75.001 && VisibleRegion.Center.Equals(PolePin(l_mpvmMain, "P-104").Position), "zoom sur le pied");

            // Code inconnu : alerte
            ShowDataMatrix("0999");
            Host.Tap("FindBarcodeCommand");
            WaitUntil(() => Host.Alerts.Any((X) => X.StartsWith(Properties.Resources.PoleNotFoundTitle) && X.Contains("999")), "pied introuvable");

            // Retour sans lecture : la page principale reste utilisable
            ShowDataMatrix(null);
            Host.Tap("FindBarcodeCommand");
            WaitForPage<BarcodeScannerPageViewModel>();
            Host.Back();
            WaitUntil(() => Host.CurrentViewModel == l_mpvmMain && !l_mpvmMain.IsBusy && l_mpvmMain.ZoomAllCommand.CanExecute(null), "page principale utilisable");
            Assert.Equal("[104] - P-104", l_mpvmMain.SelectedPoleNumber);
        }
    }
}
