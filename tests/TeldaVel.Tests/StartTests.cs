/*
 * Starts the app through the host in four situations and checks what the main page shows: a first
 * start with no package, a restart that reopens the last package and pole, a failing start
 * followed by one safe-mode start, and a start that deletes pictures marked earlier. Settings are
 * written between Start calls, so the start that follows reads them.
 */
using System.IO;
using System.Linq;
using TeldaVel.Services;
using TeldaVel.ViewModels;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Démarrage
    /// </summary>
    public class StartTests : HostTest
    {
        [Fact]
        public void FreshStartShowsDescriptionAndNoPackage()
        {
            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded, "chargée");
            var l_strPage = Host.DescribeCurrentPage();
            Assert.Contains(App.Description, l_strPage);
            Assert.Contains(Properties.Resources.NoPackage, l_strPage);
            // A normal first start is not safe mode.
            Assert.False(l_mpvmMain.IsSafeMode);
        }

        [Fact]
        public void RestartReopensLastPackageAndPole()
        {
            InstallPackage();
            Start();
            // The last package is set between two starts, so the next start reopens it.
            Settings.LastSelectedPackageFolderPath = Path.Combine(PackagesFolder, c_strPackageID);
            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded && l_mpvmMain.PolePins.Count > 0, "package rouvert");
            Host.TapMarker("P-102");
            // WaitIdle lets the selection finish before the app is started again.
            Host.WaitIdle();

            Start();
            l_mpvmMain = WaitForPage<MainPageViewModel>();
            // The reselected pole is the pin whose icon is PoleSelected.
            WaitUntil(() => l_mpvmMain.IsLoaded && l_mpvmMain.PolePins.Any((X) => X.IconName == "PoleSelected"), "pied resélectionné");
            var l_strPage = Host.DescribeCurrentPage();
            Assert.Contains("Mesures de terre Broye-Lavaux", l_strPage);
            // The other poles of the package are also shown as markers.
            Assert.Contains("[marqueur] P-101", l_strPage);
            Assert.Contains("P-102", l_mpvmMain.SelectedPoleNumber);
        }

        [Fact]
        public void UnfinishedStartGivesSafeModeOnceThenNormalStart()
        {
            // Le dernier package est illisible : le démarrage plante au chargement
            InstallPackage();
            var l_strDatabase = Path.Combine(PackagesFolder, c_strPackageID, "Data.sqlite");
            // The database bytes are kept so the package can be repaired later.
            var l_arbDatabase = File.ReadAllBytes(l_strDatabase);
            File.WriteAllText(l_strDatabase, "illisible");
            Start();
            Settings.LastSelectedPackageFolderPath = Path.GetDirectoryName(l_strDatabase);
            Start();
            // The start is considered interrupted once the host has recorded an error.
            WaitUntil(() => Host.Errors.Count > 0, "démarrage interrompu");

            // Démarrage suivant : sans carte ni package
            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded, "chargée");
            var l_strPage = Host.DescribeCurrentPage();
            Assert.True(l_mpvmMain.IsSafeMode);
            Assert.Contains(Properties.Resources.SafeMode, l_strPage);
            // Safe mode shows no map.
            Assert.DoesNotContain("[carte]", l_strPage);
            Assert.Contains(Properties.Resources.NoPackage, l_strPage);

            // Package réparé : le démarrage d'après est normal
            File.WriteAllBytes(l_strDatabase, l_arbDatabase);
            Start();
            l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded && l_mpvmMain.PolePins.Count > 0, "démarrage normal");
            Assert.False(l_mpvmMain.IsSafeMode);
            Assert.Contains("[carte]", Host.DescribeCurrentPage());
            // The repaired start adds no errors.
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void StartDeletesMarkedPictures()
        {
            Start();
            // Built after Start, so TempPicturesFolderPath can be used for the file.
            var l_pmPictures = new PicturesManager();
            var l_strPicture = Path.Combine(l_pmPictures.TempPicturesFolderPath, "a.jpeg");
            File.WriteAllBytes(l_strPicture, new byte[] { 1 });
            // Waited on synchronously, so the mark is stored before the next start.
            l_pmPictures.MarkPictureToDeleteAsync(l_strPicture).Wait();

            Start();
            WaitUntil(() => WaitForPage<MainPageViewModel>().IsLoaded, "chargée");
            Assert.False(File.Exists(l_strPicture));
        }
    }
}
