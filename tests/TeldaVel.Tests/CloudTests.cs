/*
 * Drives the app through the host to check how data reaches the SFTP server and how support
 * packages come back. Each test starts a fresh device with the HostTest helpers, and Settings
 * reads the same storage as the app. The first three tests go through the UI. In each of them, the
 * first tap of a command runs without an SFTP account, so it must show the settings error; only
 * then is the device registered and the command tapped again. The last test calls SFTPDataExchange
 * directly, to check host-key trust and the XML written for pending operations.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TeldaVel.Models;
using TeldaVel.Services;
using TeldaVel.ViewModels;
using Xunit;
using static TeldaVel.ViewModels.SendDataPageViewModel;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Envoi des données, support et les opérations en attente
    /// </summary>
    public class CloudTests : PoleTest
    {
        /// <summary>
        /// Dossier de l'appareil sur le serveur SFTP
        /// </summary>
        private string RemoteDeviceFolder => "/home/teldavel/Sync/" + Settings.DeviceID.ToString().ToUpperInvariant();

        /// <summary>
        /// Règle le compte SFTP et enregistre l'appareil sur le serveur (après Start)
        /// </summary>
        private void RegisterDevice()
        {
            // Settings are read from the storage that the running app opens, so Start must have
            // run first. The Run helper fails the test if the registration script exits with a
            // nonzero code.
            SetSFTPAccount();
            Run("bash", Path.Combine(RepositoryFolder, "servers", "servers.sh") + " register " + Settings.DeviceID);
        }

        /// <summary>
        /// Sans compte SFTP, la commande montre l'erreur dans le pied de page
        /// </summary>
        private void AssertSettingsMissing(BaseActivityViewModel p_bavmPage, string p_strCommand)
        {
            Host.Tap(p_strCommand);
            // Waits for IsBusy to clear as well as HasError, so that the error text is read only
            // after the command has finished.
            WaitUntil(() => p_bavmPage.HasError && !p_bavmPage.IsBusy, "erreur de réglages");
            Assert.Equal(Properties.Resources.ErrorSFTPSettingsMissing, p_bavmPage.ErrorDescription);
        }

        [Fact]
        public void SendDataUploadsOperationsPicturesAndDatabase()
        {
            var l_mpvmMain = OpenPole("P-201");
            // The picture goes into the ToSend tree of the data folder, where the send page counts
            // it as one remaining picture.
            var l_strPicture = Path.Combine(DataFolder, ".local", "share", "Pictures", "ToSend", "AB", "12", "ab120000-0000-0000-0000-000000000001[001].jpeg");
            Directory.CreateDirectory(Path.GetDirectoryName(l_strPicture));
            File.WriteAllBytes(l_strPicture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            Host.Tap("EditGroundMeasurementCommand");
            WaitForPage<EditGroundMeasurementPageViewModel>();
            // Marking the measurement impossible and going back is what produces the single
            // pending data operation that the counters wait for.
            Host.Set("IsMeasurementImpossible", "True");
            Host.Back();
            WaitUntil(() => Host.CurrentViewModel == l_mpvmMain && !l_mpvmMain.IsBusy, "page principale");

            OpenMenu(3);
            var l_sdpvmSend = WaitForPage<SendDataPageViewModel>();
            WaitUntil(() => l_sdpvmSend.RemainingDataCount == 1 && l_sdpvmSend.RemainingPicturesCount == 1 && !l_sdpvmSend.IsBusy, "compteurs");
            Assert.Contains(Settings.DeviceID.ToString().ToUpperInvariant(), Host.DescribeCurrentPage());
            // The send must first fail without an account, which shows that the account check
            // comes before any upload.
            AssertSettingsMissing(l_sdpvmSend, "SendAllCommand");
            RegisterDevice();
            Host.Tap("SendAllCommand");
            WaitUntil(() => l_sdpvmSend.SendCurrentPackageStatus == TaskStatus.Succeed && !l_sdpvmSend.IsBusy, "envoi terminé");
            // All four values are compared as one tuple, so a failure message shows every status
            // and counter at once.
            Assert.Equal((TaskStatus.Succeed, TaskStatus.Succeed, 0, 0), (l_sdpvmSend.SendDataStatus, l_sdpvmSend.SendPicturesStatus, l_sdpvmSend.RemainingDataCount, l_sdpvmSend.RemainingPicturesCount));
            var l_strRemote = RemoteDeviceFolder + "/PDAToServer/";
            // The first pending operation is uploaded as Data/000001.xml. The database file is
            // named after the package ID, c_strPackageID.
            Assert.Equal("GroundMeasurements", XDocument.Load(l_strRemote + "Data/000001.xml").Root.Attribute("TableName").Value);
            Assert.True(File.Exists(l_strRemote + "Pictures/" + Path.GetFileName(l_strPicture)) && File.Exists(l_strRemote + "DataBaseFiles/004711.sqlite"));
            // A successful send moves the picture from ToSend to Sent instead of deleting it.
            Assert.True(File.Exists(l_strPicture.Replace("ToSend", "Sent")) && !File.Exists(l_strPicture));
            // Removes the server-side device folder so that later tests do not find this test's
            // files.
            Directory.Delete(RemoteDeviceFolder, true);
        }

        [Fact]
        public void SupportSendsRestoresAfterConfirmationAndOpensTheUpdatePage()
        {
            InstallPackage();
            Start();
            var l_strSupport = RemoteDeviceFolder + "/Support";

            // Sans version distante, l'erreur est montrée et la liste locale aussi
            var l_strVersion = "/tmp/teldavel-servers/www/Software/TeldaVel/Version.txt";
            // Hiding Version.txt makes the remote version unavailable. The finally block puts it
            // back even if the wait fails, so other tests still see a remote version.
            File.Move(l_strVersion, l_strVersion + ".off");
            try
            {
                OpenMenu(5);
                var l_spvmOffline = WaitForPage<SupportPageViewModel>();
                WaitUntil(() => l_spvmOffline.HasError && l_spvmOffline.PackageDescriptions.Count == 1 && !l_spvmOffline.IsBusy, "page de support sans version");
            }
            finally
            {
                File.Move(l_strVersion + ".off", l_strVersion);
            }
            Host.Back();

            OpenMenu(5);
            var l_spvmSupport = WaitForPage<SupportPageViewModel>();
            WaitUntil(() => l_spvmSupport.PackageDescriptions.Count == 1 && !l_spvmSupport.IsBusy, "page de support");
            Assert.True(l_spvmSupport.RemoteVersion > l_spvmSupport.LocalVersion);
            // LastOpened is cleared so that the wait passes only on a new browser open.
            Xamarin.Essentials.Browser.LastOpened = null;
            Host.Tap("BrowseUpdatePageCommand");
            WaitUntil(() => Xamarin.Essentials.Browser.LastOpened == "https://downloads.example/Software/TeldaVel/Download.html", "page de mise à jour");

            Host.Select("SelectedPackageDescription", 0);
            AssertSettingsMissing(l_spvmSupport, "SendSelectedPackageCommand");
            RegisterDevice();
            Host.Select("SelectedPackageDescription", 0);
            Host.Tap("SendSelectedPackageCommand");
            WaitUntil(() => File.Exists(l_strSupport + "/" + c_strPackageID + "/Data.sqlite") && !l_spvmSupport.IsBusy, "package envoyé");
            Assert.False(l_spvmSupport.HasError);

            // Le support rend le package sous un autre ID : restauré seulement après Oui
            Directory.Move(l_strSupport + "/" + c_strPackageID, l_strSupport + "/004799");
            Host.AnswerNextAlert(false);
            Host.Tap("RestorePackageCommand");
            // WaitIdle lets the refused restore finish before the test checks that nothing was
            // written.
            Host.WaitIdle();
            Assert.False(Directory.Exists(Path.Combine(PackagesFolder, "004799")));
            Host.AnswerNextAlert(true);
            Host.Tap("RestorePackageCommand");
            WaitUntil(() => File.Exists(Path.Combine(PackagesFolder, "004799", "Data.sqlite")) && !l_spvmSupport.IsBusy, "package restauré");
            // Each of the two taps asks for confirmation, so the confirmation text appears in
            // exactly two alerts.
            Assert.Equal(2, Host.Alerts.Count((X) => X.Contains(Properties.Resources.ConfirmSupportPackageRestore)));
            Host.Back();
            OpenMenu(2);
            Assert.Contains("004799", WaitForPage<OpenPackagePageViewModel>().PackageDescriptions.Select((X) => X.ID));
            Directory.Delete(RemoteDeviceFolder, true);
        }

        [Fact]
        public async System.Threading.Tasks.Task ConnectTrustsTheFirstHostKeyAndThenOnlyIt()
        {
            Start();
            SetSFTPAccount();
            var l_sdeExchange = new SFTPDataExchange(Settings);
            // The first connection writes the server's host key to KnownHost.txt.
            await l_sdeExchange.ConnectAsync();
            await l_sdeExchange.DisconnectAsync();
            var l_strKnownHost = Path.Combine(DataFolder, "KnownHost.txt");
            Assert.StartsWith("ssh-", File.ReadAllText(l_strKnownHost));

            // Once the stored key no longer matches the server's key, connecting has to throw.
            File.WriteAllText(l_strKnownHost, "ssh-ed25519 AAAA");
            await Assert.ThrowsAnyAsync<Exception>(() => l_sdeExchange.ConnectAsync());
        }

        [Fact]
        public void PendingOperationIsWrittenAsNumberedXml()
        {
            Start();
            var l_sdeExchange = new SFTPDataExchange(Settings);
            Assert.Equal(0, l_sdeExchange.DataToSendCount);
            // The sync operation index starts at 1 on a new device.
            Assert.Equal(1, Settings.GetSyncOperationIndex());
            var l_gmMeasurement = new GroundMeasurement { ID = Guid.NewGuid(), PendingOperation = DataOperations.Update, ZeMeasurementValue = 1.5f, InspectorID = 3 };
            l_sdeExchange.WriteXMLPendingOperation(l_gmMeasurement);
            l_sdeExchange.WriteXMLPendingOperation(new GroundMeasurement());
            // After the two writes, one file is counted as data to send, while the index has moved
            // from 1 to 3.
            Assert.Equal(1, l_sdeExchange.DataToSendCount);
            Assert.Equal(3, Settings.GetSyncOperationIndex());

            // The file numbered 000002 holds the first measurement's values, as the ID and the
            // other columns below show.
            var l_xeData = XDocument.Load(Path.Combine(DataFolder, "Sync", "PendingOperations", "000002.xml")).Root;
            Assert.Equal(("Data", "Update", "GroundMeasurements", typeof(App).Assembly.GetName().Version.ToString()),
                (l_xeData.Name.LocalName, (string)l_xeData.Attribute("Operation"), (string)l_xeData.Attribute("TableName"), (string)l_xeData.Attribute("Version")));
            Assert.InRange(DateTime.Parse((string)l_xeData.Attribute("DateTime"), System.Globalization.CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
            // Builds "Type=Value" from a column element. A null column therefore appears as
            // "DBNull=".
            string Column(string p_strName) => (string)l_xeData.Element(p_strName).Attribute("Type") + "=" + (string)l_xeData.Element(p_strName).Attribute("Value");
            Assert.Equal(new[] { "Guid=" + l_gmMeasurement.ID, "Single=1.5", "Int32=3", "DBNull=", "Boolean=False" },
                new[] { "ID", "ZeMeasurementValue", "InspectorID", "IsZtConsistent", "IsMeasurementPossible" }.Select(Column));
            // PendingOperation and TableName are written as attributes of the root, not as column
            // elements.
            Assert.Null(l_xeData.Element("PendingOperation"));
            Assert.Null(l_xeData.Element("TableName"));
        }
    }
}
