/*
 * Checks how pictures are stored, numbered, listed and deleted, both through the pole pages driven
 * by the host and by calling a PicturesManager directly. PicturePath rebuilds the path a picture
 * should get, so each test can compare actual paths with expected ones. NewManager points
 * XDG_DATA_HOME at the test's data folder before building a manager, so several instances in one
 * test share the same folders and the same delete list. WriteJpegs supplies real JPEG files for
 * the manager to tidy, pick from the gallery or delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using TeldaVel.Services;
using TeldaVel.ViewModels;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Photos et remarques ; appels du PicturesManager qu'aucune page ne fait ; leurs règles
    /// </summary>
    public class PicturesTests : PoleTest
    {
        /// <summary>
        /// Fixed ID, so expected paths are known in advance; its upper-case form starts with AB12,
        /// which gives the AB/12 folder levels.
        /// </summary>
        private static readonly Guid s_gAB12 = Guid.Parse("ab120000-0000-0000-0000-000000000001");

        /// <summary>
        /// Same root as the XDG_DATA_HOME set in NewManager, followed by Pictures.
        /// </summary>
        private string PicturesFolder => Path.Combine(DataFolder, ".local", "share", "Pictures");

        /// <summary>
        /// Expected path of picture number p_nNumber for an ID, under p_strType (ToSend or Sent).
        /// </summary>
        private string PicturePath(string p_strType, Guid p_gID, int p_nNumber)
        {
            var l_strID = p_gID.ToString().ToUpperInvariant();
            // Folder levels use the upper-case ID, but the file name uses the GUID's default
            // lower-case text. For s_gAB12 and number 1 this gives
            // ToSend/AB/12/ab120000-0000-0000-0000-000000000001[001].jpeg.
            return Path.Combine(PicturesFolder, p_strType, l_strID.Substring(0, 2), l_strID.Substring(2, 2), p_gID + "[" + p_nNumber.ToString("000") + "].jpeg");
        }

        /// <summary>
        /// Écrit des JPEG dans un dossier et le retourne
        /// </summary>
        private string WriteJpegs(string p_strFolder, params string[] p_arstrNames)
        {
            Directory.CreateDirectory(p_strFolder);
            // One 8x8 bitmap is encoded once at quality 80, and the same bytes are written under
            // every name.
            using (var l_bmp = new SKBitmap(8, 8))
            using (var l_data = SKImage.FromBitmap(l_bmp).Encode(SKEncodedImageFormat.Jpeg, 80))
            {
                foreach (var l_strName in p_arstrNames)
                {
                    File.WriteAllBytes(Path.Combine(p_strFolder, l_strName), l_data.ToArray());
                }
            }
            // The folder is returned so the call can be passed straight to TidyPicturesAsync.
            return p_strFolder;
        }

        /// <summary>
        /// PicturesManager sans l'hôte, dans le dossier de données du test
        /// </summary>
        private PicturesManager NewManager()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, ".local", "share"));
            // The variable is process-wide and is set again on every call, before the constructor
            // runs.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataFolder, ".local", "share"));
            return new PicturesManager();
        }

        [Fact]
        public void TakeDeleteOpenPicturesAndSaveRemarks()
        {
            OpenPole("P-201");
            WriteJpegs(Host.CameraFolder, "a.jpg", "b.jpg");
            // The edited inspection's ID decides where this pole's pictures go.
            Host.Tap("EditGroundMeasurementCommand");
            var l_gID = WaitForPage<EditGroundMeasurementPageViewModel>().EditedBaseInspection.ID;
            Host.Tap("EditPicturesAndRemarksCommand");
            var l_vm = WaitForPage<PicturesAndRemarksPageViewModel>();
            Host.Tap("TakeOnePictureCommand");
            // Waiting for IsBusy to clear keeps the second tap from starting while the first
            // picture is still being stored.
            WaitUntil(() => l_vm.Pictures.Count == 1 && !l_vm.IsBusy, "photo 1");
            Host.Tap("TakeOnePictureCommand");
            WaitUntil(() => l_vm.Pictures.Count == 2 && !l_vm.IsBusy, "photo 2");
            // Numbers go up from 1 in the order the pictures were taken.
            Assert.Equal(new[] { PicturePath("ToSend", l_gID, 1), PicturePath("ToSend", l_gID, 2) }, l_vm.Pictures);

            Host.Tap("OpenPictureInViewerCommand", 1);
            // Index 1 opens the second picture, so the viewer receives the path of number 2.
            WaitUntil(() => Xamarin.Essentials.Launcher.LastOpened == PicturePath("ToSend", l_gID, 2), "visionneuse");
            Host.Tap("DeletePictureCommand", 0);
            WaitUntil(() => l_vm.Pictures.Count == 1, "supprimée de la liste");
            // Deleting from the list leaves the file on disk until the next start.
            Assert.True(File.Exists(PicturePath("ToSend", l_gID, 1)));
            Host.Set("Remarks", "Poteau penché");

            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            // After the restart, the picture marked for deletion is gone, while the one that was
            // kept stays.
            WaitUntil(() => l_mpvmMain.SelectedPin != null && !File.Exists(PicturePath("ToSend", l_gID, 1)), "supprimée au démarrage");
            Assert.True(File.Exists(PicturePath("ToSend", l_gID, 2)));
            Assert.Equal("Poteau penché", SelectedPole(l_mpvmMain).LastGroundMeasurement.Remarks);
        }

        [Fact]
        public async Task TidyAndPickNumberAfterTheExistingOnes()
        {
            var l_pm = NewManager();
            // A folder that does not exist gives null, not an empty array.
            Assert.Null(await l_pm.TidyPicturesAsync(Path.Combine(DataFolder, "None"), s_gAB12));
            var l_arstrTidied = await l_pm.TidyPicturesAsync(WriteJpegs(Path.Combine(DataFolder, "Raw"), "x.jpg", "y.jpg"), s_gAB12);
            // Sorted before comparing, because the order of the returned paths is not asserted.
            Assert.Equal(new[] { 1, 2 }.Select((X) => PicturePath("ToSend", s_gAB12, X)), l_arstrTidied.OrderBy((X) => X));
            // Tidying moves the raw files away, so the source folder ends up empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(DataFolder, "Raw")));

            Plugin.Media.CrossMedia.GalleryFolderPath = WriteJpegs(Path.Combine(DataFolder, "Gallery"), "g.jpg");
            // The gallery picture gets number 3, after the two already stored for this ID.
            Assert.Equal(new[] { PicturePath("ToSend", s_gAB12, 3) }, await l_pm.PickPicturesFromGalleryAsync(s_gAB12));
        }

        [Fact]
        public async Task DeleteOldPicturesDeletesSentOnesTwoMonthsOldAndEmptyFolders()
        {
            var l_pm = NewManager();
            var l_strOld = PicturePath("Sent", s_gAB12, 1);
            // A second ID, so the recent picture sits in AB/34, a folder other than the old one's.
            var l_strRecent = PicturePath("Sent", Guid.Parse("ab340000-0000-0000-0000-000000000001"), 1);
            WriteJpegs(Path.GetDirectoryName(l_strOld), Path.GetFileName(l_strOld));
            WriteJpegs(Path.GetDirectoryName(l_strRecent), Path.GetFileName(l_strRecent));
            // Only the first picture is dated two months back; the second keeps its current
            // creation time.
            File.SetCreationTime(l_strOld, DateTime.Today.AddMonths(-2));
            var l_arSteps = new List<(int, int)>();
            l_pm.OldPicturesDeletionStepChanged += (p_nStep, p_nCount) => l_arSteps.Add((p_nStep, p_nCount));

            Assert.Equal(1, await l_pm.DeleteOldPicturesAsync());
            // The progress event fired once, with the pair (1, 1).
            Assert.Equal(new[] { (1, 1) }, l_arSteps);
            // The AB/12 folder is removed once its only file is deleted.
            Assert.False(Directory.Exists(Path.GetDirectoryName(l_strOld)));
            Assert.True(File.Exists(l_strRecent));
        }

        [Fact]
        public async Task DeleteListIsKeptAcrossInstancesAndItsNumbersAreNotReused()
        {
            // Each NewManager call is a separate instance, so this test shows that marks persist
            // between them.
            var l_strFirst = (await NewManager().TidyPicturesAsync(WriteJpegs(Path.Combine(DataFolder, "Raw"), "x.jpg"), s_gAB12))[0];
            await NewManager().MarkPictureToDeleteAsync(l_strFirst);
            // A picture marked for deletion no longer counts as one to send.
            Assert.Equal(0, NewManager().PicturesToSendCount);

            var l_pm = NewManager();
            // A marked picture is also left out of the ID's listed pictures.
            Assert.Empty(await l_pm.GetPicturesFilesPathsAsync(s_gAB12));
            // The new picture gets number 2, not 1, even though number 1 is only marked.
            Assert.Equal(PicturePath("ToSend", s_gAB12, 2), (await l_pm.TidyPicturesAsync(WriteJpegs(Path.Combine(DataFolder, "Raw"), "y.jpg"), s_gAB12))[0]);
            await NewManager().DeleteMarkedPicturesAsync();
            Assert.False(File.Exists(l_strFirst));
            // Once the marked pictures are deleted, the delete list file is removed too.
            Assert.False(File.Exists(Path.Combine(DataFolder, ".local", "share", "PicturesToDelete.txt")));
        }

        [Fact]
        public async Task MoveToSentKeepsThePlaceAndRemovesEmptiedFolders()
        {
            var l_pm = NewManager();
            var l_gAB34 = Guid.Parse("ab340000-0000-0000-0000-000000000001");
            var l_strFirst = (await l_pm.TidyPicturesAsync(WriteJpegs(Path.Combine(DataFolder, "Raw"), "x.jpg"), s_gAB12))[0];
            var l_strSecond = (await l_pm.TidyPicturesAsync(WriteJpegs(Path.Combine(DataFolder, "Raw"), "y.jpg"), l_gAB34))[0];

            await l_pm.MovePictureToSentFolderAsync(l_strFirst);
            Assert.True(File.Exists(PicturePath("Sent", s_gAB12, 1)));
            // Moving the AB12 picture leaves AB/12 empty, so it is removed, and only AB/34 remains
            // under ToSend/AB.
            Assert.Equal(new[] { Path.Combine(PicturesFolder, "ToSend", "AB", "34") }, Directory.GetDirectories(Path.Combine(PicturesFolder, "ToSend", "AB")));

            await l_pm.MovePictureToSentFolderAsync(l_strSecond);
            // After the second move, AB itself is empty and is removed as well.
            Assert.Empty(Directory.GetDirectories(Path.Combine(PicturesFolder, "ToSend")));
            // Number 1 now lives under Sent, yet the next ToSend picture for AB12 still gets 2.
            Assert.Equal(PicturePath("ToSend", s_gAB12, 2), (await l_pm.TidyPicturesAsync(WriteJpegs(Path.Combine(DataFolder, "Raw"), "z.jpg"), s_gAB12))[0]);
        }
    }
}
