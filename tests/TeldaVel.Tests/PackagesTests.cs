/*
 * Covers downloading, opening and deleting packages on the started host, plus package description
 * rules on files written to disk. The helpers start the app, open a local package by its ID
 * through the menu, and write a minimal description XML into its own folder. Several tests change
 * package files or the SQLite database directly, then check how the app reacts. The last tests use
 * the data exchange and data service classes without the UI.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using TeldaVel.Models;
using TeldaVel.Services;
using TeldaVel.ViewModels;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Télécharger, ouvrir, supprimer des packages, et leurs règles
    /// </summary>
    public class PackagesTests : HostTest
    {
        #region Outils

        /// <summary>
        /// Démarre l'application et attend la page principale chargée
        /// </summary>
        private MainPageViewModel StartMain()
        {
            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded, "chargée");
            return l_mpvmMain;
        }

        /// <summary>
        /// Ouvre le package local d'ID donné par la page d'ouverture et attend ses pins
        /// </summary>
        private void OpenPackage(MainPageViewModel p_mpvmMain, string p_strID, int p_nPinsCount)
        {
            OpenMenu(2);
            var l_opvmOpen = WaitForPage<OpenPackagePageViewModel>();
            // FindIndex gives the row of the package with that ID in the open page's list, and
            // that row is selected.
            Host.Select("SelectedPackageDescription", l_opvmOpen.PackageDescriptions.ToList().FindIndex((X) => X.ID == p_strID));
            WaitUntil(() => Host.CurrentViewModel == p_mpvmMain && p_mpvmMain.PolePins.Count == p_nPinsCount && !p_mpvmMain.IsBusy, "package ouvert");
        }

        /// <summary>
        /// Écrit une description de package dans un nouveau dossier
        /// </summary>
        private string WriteDescription(string p_strID, string p_strFields)
        {
            var l_strFolder = Path.Combine(DataFolder, "Descriptions", p_strID);
            Directory.CreateDirectory(l_strFolder);
            // The given fields are wrapped in a PackageDescription root element. Malformed fields
            // produce a malformed file.
            File.WriteAllText(Path.Combine(l_strFolder, PackageDescription.FileName), "<PackageDescription>" + p_strFields + "</PackageDescription>");
            return l_strFolder;
        }

        #endregion

        [Fact]
        public void LoadPackagesNeedsSettingsThenReplacesAndReopensTheOpenPackage()
        {
            InstallPackage();
            var l_mpvmMain = StartMain();
            OpenMenu(1);
            var l_lpvmLoad = WaitForPage<LoadPackagesPageViewModel>();
            // Without SFTP settings, loading fails with a settings error instead of listing the
            // server.
            WaitUntil(() => l_lpvmLoad.HasError && !l_lpvmLoad.IsBusy, "erreur de réglages");
            Assert.Equal(Properties.Resources.ErrorSFTPSettingsMissing, l_lpvmLoad.ErrorDescription);
            Host.Back();

            // Le package local a perdu un pied : le téléchargement le remplace
            using (var l_scDatabase = new SQLiteConnection(Path.Combine(PackagesFolder, c_strPackageID, "Data.sqlite")))
            {
                // A pole row is removed straight from the database, so the local package opens
                // with 4 pins and the download must bring back the fifth.
                l_scDatabase.Execute("DELETE FROM Poles WHERE Name = ?", "P-101");
            }
            SetSFTPAccount();
            OpenPackage(l_mpvmMain, c_strPackageID, 4);
            OpenMenu(1);
            l_lpvmLoad = WaitForPage<LoadPackagesPageViewModel>();
            WaitUntil(() => l_lpvmLoad.PackageDescriptions.Count > 0 && !l_lpvmLoad.IsBusy, "liste du serveur");
            Assert.Equal(new[] { c_strPackageID }, l_lpvmLoad.PackageDescriptions.Select((X) => X.Package.ID));
            // Check the first, and only, server package.
            Host.Set("IsChecked", "True", 0);
            Host.Tap("DownloadPackagesCommand");
            // The download replaces the open package, reopens it and returns to the main page.
            WaitUntil(() => Host.CurrentViewModel == l_mpvmMain && l_mpvmMain.PolePins.Count == 5 && !l_mpvmMain.IsBusy, "package remplacé et rouvert");
            Assert.Contains(l_mpvmMain.PolePins, (X) => X.Label == "P-101");
        }

        [Fact]
        public void LoadPackagesFailureIsShownAndFreesThePage()
        {
            var l_mpvmMain = StartMain();
            SetSFTPAccount();
            OpenMenu(1);
            var l_lpvmLoad = WaitForPage<LoadPackagesPageViewModel>();
            WaitUntil(() => l_lpvmLoad.PackageDescriptions.Count > 0 && !l_lpvmLoad.IsBusy, "liste du serveur");
            // The wrong password is set only after the list is loaded, so the failure happens
            // during the download itself.
            Settings.SetSFTPPasswordAsync("mauvais1").Wait();
            Host.Set("IsChecked", "True", 0);
            Host.Tap("DownloadPackagesCommand");
            WaitUntil(() => l_lpvmLoad.HasError && !l_lpvmLoad.IsBusy, "erreur de connexion");
            // The failure is reported on the page, not as an unhandled error.
            Assert.Empty(Host.Errors);

            // Retour avec un package mis à jour alors qu'aucun n'est ouvert
            Host.Back();
            // Simulates returning with updated packages while none is open. The main view model
            // must not fail, and must still show the no-package text.
            Host.Main.Invoke(() => l_mpvmMain.OnNavigatedTo(new Prism.Navigation.NavigationParameters { { "PackagesUpdated", null } }));
            Host.WaitIdle();
            Assert.Empty(Host.Errors);
            Assert.Equal(Properties.Resources.NoPackage, l_mpvmMain.PackageDescription);
        }

        [Fact]
        public void PolesOfAPostSkipAStartWithoutPoles()
        {
            var l_pPost = new Post { ID = Guid.NewGuid() };
            var l_sStart = new Start { ID = Guid.NewGuid(), PostID = l_pPost.ID };
            l_sStart.AssignPoles(new System.Collections.Generic.List<Pole> { new Pole { StartID = l_sStart.ID } });
            l_pPost.AssignStarts(new System.Collections.Generic.List<Start> { new Start { ID = Guid.NewGuid(), PostID = l_pPost.ID }, l_sStart });
            // Poles gathers the poles of each start of the post. The start without poles adds
            // nothing, so exactly one pole remains.
            Assert.Single(l_pPost.Poles);
        }

        [Fact]
        public void OpenPackageShowsItsPolesAndIsReopenedAtTheNextStart()
        {
            InstallPackage();
            var l_mpvmMain = StartMain();
            OpenPackage(l_mpvmMain, c_strPackageID, 5);
            Assert.Equal("Mesures de terre Broye-Lavaux", l_mpvmMain.PackageDescription);
            Assert.Equal(new[] { "P-101", "P-102", "P-103", "P-104", "P-201" }, l_mpvmMain.PolePins.Select((X) => X.Label).OrderBy((X) => X));
            // LV03, LV95 et WGS84 : tous en Suisse, et tous montrés par le zoom
            Assert.All(l_mpvmMain.PolePins, (X) =>
            {
                Assert.InRange(X.Position.Latitude, 45.8, 47.9);
                Assert.InRange(X.Position.Longitude, 5.9, 10.5);
                // Every pin must lie within the latitude span shown after opening.
                Assert.InRange(Math.Abs(X.Position.Latitude - l_mpvmMain.MapDisplaySpan.Center.Latitude), 0, l_mpvmMain.MapDisplaySpan.LatitudeDegrees / 2);
            });

            // Starting again, with no action, reopens the last package.
            l_mpvmMain = StartMain();
            WaitUntil(() => l_mpvmMain.PolePins.Count == 5, "package rouvert");
            Assert.Equal("Mesures de terre Broye-Lavaux", l_mpvmMain.PackageDescription);
        }

        [Fact]
        public void DeletePackagesRemovesTheCheckedOnesAndClosesTheOpenOne()
        {
            InstallPackage();
            // The server script builds a copy of the package, which is moved under another ID so
            // that two local packages exist.
            Run("bash", Path.Combine(RepositoryFolder, "servers", "servers.sh") + " make-package " + DataFolder + " " + c_strPackageID);
            Directory.Move(Path.Combine(DataFolder, c_strPackageID), Path.Combine(PackagesFolder, "004799"));
            var l_mpvmMain = StartMain();
            OpenPackage(l_mpvmMain, c_strPackageID, 5);
            OpenMenu(4);
            var l_dpvmDelete = WaitForPage<DeletePackagesPageViewModel>();
            WaitUntil(() => l_dpvmDelete.PackageDescriptions.Count == 2, "packages locaux");
            Host.Set("IsChecked", "True", l_dpvmDelete.PackageDescriptions.ToList().FindIndex((X) => X.Package.ID == c_strPackageID));
            Host.Tap("DeletePackagesCommand");
            WaitUntil(() => Host.CurrentViewModel == l_mpvmMain && l_mpvmMain.PackageDescription == Properties.Resources.NoPackage && l_mpvmMain.PolePins.Count == 0, "aucun package");
            // Only the checked package folder is removed. Because it was open, the main page
            // closes it.
            Assert.Equal(new[] { "004799" }, Directory.GetDirectories(PackagesFolder).Select(Path.GetFileName));
            OpenMenu(2);
            Assert.Equal(new[] { "004799" }, WaitForPage<OpenPackagePageViewModel>().PackageDescriptions.Select((X) => X.ID));
        }

        /// <summary>
        /// The description uses Name when present. Otherwise it combines fields depending on which
        /// ones exist and on whether Starts lists one start or several, as these rows show.
        /// Unclosed XML gives an invalid description.
        /// </summary>
        [Theory]
        [InlineData("<Name Value='Mesures' /><Tension Value='BT' />", "Mesures")]
        [InlineData("<Tension Value='BT' /><Cities Value='Moudon' /><Starts Value='L1' />", "BT : Moudon")]
        [InlineData("<Network Value='Broye' /><Tension Value='MT' /><Posts Value='Cully' /><Starts Value='L1/L2' />", "Broye : MT")]
        [InlineData("<Network Value='Broye' /><Tension Value='MT' /><Posts Value='Cully' /><Starts Value='L1' />", "MT : Cully / L1")]
        [InlineData("<Name Value='Mesures'>", null)]
        public void PackageDescriptionVariants(string p_strFields, string p_strExpected)
        {
            var l_pdDescription = new PackageDescription(WriteDescription("000042", p_strFields));
            Assert.Equal("000042", l_pdDescription.ID);
            // An invalid description shows its error text as the description.
            Assert.Equal(p_strExpected == null ? l_pdDescription.ErrorDescription : p_strExpected, l_pdDescription.Description);
            Assert.Equal(p_strExpected != null, l_pdDescription.IsValid);
        }

        [Fact]
        public void PackageDescriptionReadsTheServersFile()
        {
            InstallPackage();
            var l_pdDescription = new PackageDescription(Path.Combine(PackagesFolder, c_strPackageID));
            Assert.True(l_pdDescription.IsValid && l_pdDescription.IsNextGeneration && l_pdDescription.IsGroundMeasurementInspectionKind);
            Assert.Equal(new DateTime(2024, 3, 4, 8, 15, 0), l_pdDescription.CreationTime);
            Assert.Equal(("Gestionnaire Exemple SA", "Moudon/Cully", 6, 4), (l_pdDescription.ManagerName, l_pdDescription.PostNames, l_pdDescription.PolesCount, l_pdDescription.InspectedPolesCount));
            Assert.StartsWith("004711 [4/6 - ", l_pdDescription.Detail);
            // A folder without a description file is invalid.
            Assert.False(new PackageDescription(Path.Combine(PackagesFolder, "000000")).IsValid);
        }

        [Fact]
        public void LocalListKeepsNextGenerationGroundPackagesSortedByDescription()
        {
            WriteDescription("B", "<NextGeneration Value='True' /><InspectionKindID Value='2' /><Name Value='Zeta' />");
            WriteDescription("A", "<NextGeneration Value='true' /><InspectionKindID Value='2' /><Name Value='Alpha' />");
            WriteDescription("C", "<NextGeneration Value='False' /><InspectionKindID Value='2' /><Name Value='Beta' />");
            WriteDescription("D", "<NextGeneration Value='True' /><InspectionKindID Value='1' /><Name Value='Gamma' />");
            WriteDescription("E", "<Name");
            Directory.CreateDirectory(Path.Combine(DataFolder, "Descriptions", "F"));
            var l_arpdList = new SFTPDataExchange(null).GetLocalPackagesList(Path.Combine(DataFolder, "Descriptions"));
            // Only entries with NextGeneration true, in either letter case, and InspectionKindID 2
            // are kept. The malformed file and the empty folder are dropped. The list is ordered
            // by description: Alpha before Zeta.
            Assert.Equal(new[] { "A", "B" }, l_arpdList.Select((X) => X.ID));
        }

        [Fact]
        public async System.Threading.Tasks.Task DeleteRecordsADeleteOperation()
        {
            InstallPackage();
            var l_sdsData = new SQLiteDataService();
            await l_sdsData.SetCurrentPackageAsync(new PackageDescription(Path.Combine(PackagesFolder, c_strPackageID)));
            var l_gmMeasurement = l_sdsData.CurrentPackage.Poles.First((X) => X.Name == "P-101").GroundMeasurements.First();
            // The second delete of the same measurement returns false.
            Assert.True(await l_sdsData.DeleteItemAsync(l_gmMeasurement));
            Assert.False(await l_sdsData.DeleteItemAsync(l_gmMeasurement));
            // The current package is set to none before the file is opened with a separate
            // connection.
            await l_sdsData.SetCurrentPackageAsync(null);
            using (var l_scDatabase = new SQLiteConnection(Path.Combine(PackagesFolder, c_strPackageID, "Data.sqlite")))
            {
                // The successful delete recorded exactly one delete operation for this
                // measurement, ready to send.
                Assert.Equal(1, l_scDatabase.ExecuteScalar<int>("SELECT COUNT(*) FROM DeleteOperations WHERE TableName = ? AND ItemID = ?", "GroundMeasurements", l_gmMeasurement.ID));
            }
        }
    }
}
