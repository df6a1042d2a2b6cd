/*
 * Drives the ground measurement edit page on the host and checks what it saves, then tests the
 * measurement rules on bare objects. PoleTest installs the sample package, opens it through the
 * third main menu entry and taps a pole marker. Tests then read the selected pole through the
 * selected pin's Tag. The edit test fills each field, returns to the map, waits until the database
 * holds the last change, and restarts the app to check that every value was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldaVel.Models;
using TeldaVel.Services;
using TeldaVel.ViewModels;
using TeldaVel.Views.Controls;
using Xamarin.Forms;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Base des tests sur un pied choisi du package 004711 ouvert par la page Ouvrir un package
    /// </summary>
    public abstract class PoleTest : HostTest
    {
        /// <summary>
        /// Installe et ouvre le package, puis touche le marqueur du pied
        /// </summary>
        protected MainPageViewModel OpenPole(string p_strPole)
        {
            InstallPackage();
            Start();
            WaitForPage<MainPageViewModel>();
            Host.Tap("MainMenuCommand");
            WaitForPage<MainMenuPopupPageViewModel>();
            Host.Select("SelectedMenuItem", 2);
            WaitForPage<OpenPackagePageViewModel>();
            Host.Select("SelectedPackageDescription", 0);
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            // Pins are added after the page appears, so the test waits for this pole's pin before
            // tapping its marker.
            WaitUntil(() => l_mpvmMain.PolePins.Any((X) => X.Label == p_strPole), "pins");
            Host.TapMarker(p_strPole);
            // Becoming able to edit the measurement is the sign that the tap selected the pole.
            WaitUntil(() => l_mpvmMain.CanEditMeasurement, "pied choisi");
            return l_mpvmMain;
        }

        /// <summary>
        /// Pied du pin choisi
        /// </summary>
        protected static Pole SelectedPole(MainPageViewModel p_mpvmMain) => (Pole)p_mpvmMain.SelectedPin.Tag;
    }

    /// <summary>
    /// Édition de la mesure de mise à la terre, et ses règles
    /// </summary>
    public class MeasurementTests : PoleTest
    {
        [Fact]
        public void EditSavesEveryFieldAndColoursThePin()
        {
            var l_mpvmMain = OpenPole("P-201");
            Host.Tap("EditGroundMeasurementCommand");
            var l_gm = (GroundMeasurement)WaitForPage<EditGroundMeasurementPageViewModel>().EditedBaseInspection;
            // The data tab is the first child of the edit TabbedPage. Pages and their binding
            // contexts are read on the main thread.
            var l_tab = Host.Main.Invoke(() => ((TabbedPage)Host.CurrentPage).Children[0]);
            var l_vmData = Host.Main.Invoke(() => (GroundMeasurementDataPageViewModel)l_tab.BindingContext);
            // A new measurement is created when the page opens: stamped within the last minute,
            // with the first inspector of the list.
            Assert.InRange((DateTime.Now - l_gm.CreationTime).TotalMinutes, 0, 1);
            Assert.Equal(l_vmData.Inspectors[0].ID, l_gm.InspectorID);

            Host.Select("SelectedInspector", 1);
            Host.Set("IsMeasurementImpossible", "True");
            var l_entry = Host.Main.Invoke(() => Descendants(l_tab).OfType<FloatEdit>().SelectMany(Descendants).OfType<Entry>().Single());
            // After "3,5" is accepted, "abc" and "100000" are typed as well. ZeMeasurementValue
            // still holds 3.5 afterwards, so those entries do not replace it.
            foreach (var l_strText in new[] { "3,5", "abc", "100000" })
            {
                Host.Main.Invoke(() => l_entry.Text = l_strText);
            }
            // The saved record shows that contact impedance choice 2 gives IsZtConsistent false.
            Host.Set("SelectedContactImpedanceIndex", "2");
            Host.Select("SelectedGroundingState", 1);
            Host.Set("IsLightningArresterDisconnected", "True");
            Assert.Equal(3.5f, l_gm.ZeMeasurementValue);

            Host.Back();
            // Going back refreshes the pin. With Ze 3.5 and an inconsistent Zt, it turns orange.
            WaitUntil(() => l_mpvmMain.PolePins.First((X) => X.Label == "P-201").IconName == "IconOrange" && !l_mpvmMain.IsBusy, "pin orange");

            // Réouverture du package, une fois la dernière modification écrite : tout est
            // enregistré, en insertion à envoyer
            // (lue par la connexion partagée de l'application : une autre bloquerait ses écritures)
            var l_sacData = new SQLite.SQLiteAsyncConnection(System.IO.Path.Combine(PackagesFolder, c_strPackageID, "Data.sqlite"));
            WaitUntil(() => l_sacData.FindAsync<GroundMeasurement>(l_gm.ID).Result?.IsLightningArresterDisconnected == true, "dernière modification écrite");
            // Start again without opening a package: the last package and the last selected pole
            // must come back on their own.
            Start();
            var l_mpvmAgain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmAgain.SelectedPin != null, "pied rechoisi");
            var l_gmSaved = SelectedPole(l_mpvmAgain).LastGroundMeasurement;
            Assert.Equal(l_gm.ID, l_gmSaved.ID);
            // The record was never sent, so it stays marked as an insertion to send.
            Assert.Equal(DataOperations.Insert, l_gmSaved.PendingOperation);
            Assert.Equal(l_vmData.Inspectors[1].ID, l_gmSaved.InspectorID);
            Assert.Equal(l_vmData.Inspectors[1].ID, Settings.LastSelectedInspectorID);
            Assert.False(l_gmSaved.IsMeasurementPossible);
            Assert.Equal(3.5f, l_gmSaved.ZeMeasurementValue);
            Assert.False(l_gmSaved.IsZtConsistent);
            Assert.Equal(l_vmData.GroundingStates[1].ID, l_gmSaved.GroundingStateID);
            Assert.True(l_gmSaved.IsLightningArresterDisconnected);
        }

        [Fact]
        public void OldMeasurementAsksBeforeANewOne()
        {
            var l_mpvmMain = OpenPole("P-101");
            var l_pPole = SelectedPole(l_mpvmMain);
            var l_nCount = l_pPole.GroundMeasurements.Count;
            Settings.LastSelectedInspectorID = 3;

            // P-101 already has a measurement, and the alert appears before a new one is made.
            // Refusing leaves the count unchanged. Accepting opens the page with one more
            // measurement.
            Host.AnswerNextAlert(false);
            Host.Tap("EditGroundMeasurementCommand");
            WaitUntil(() => Host.Alerts.Count == 1 && !l_mpvmMain.IsBusy, "annulé");
            Assert.Equal(l_nCount, l_pPole.GroundMeasurements.Count);

            Host.AnswerNextAlert(true);
            Host.Tap("EditGroundMeasurementCommand");
            var l_gm = WaitForPage<EditGroundMeasurementPageViewModel>().EditedBaseInspection;
            Assert.Equal(l_nCount + 1, l_pPole.GroundMeasurements.Count);
            Assert.Same(l_pPole.LastGroundMeasurement, l_gm);
            // The new measurement takes its inspector from Settings.LastSelectedInspectorID, set
            // to 3 above.
            Assert.Equal(3, l_gm.InspectorID);
        }

        /// <summary>
        /// The result comes from Ze first; with Ze 3.5 it depends on Zt: true gives Passable, null
        /// gives Bad. Without Ze, an inconsistent Zt gives Bad. Without either value there is no
        /// result.
        /// </summary>
        [Theory]
        [InlineData(0.8f, false, GroundMeasurementResults.Good)]
        [InlineData(3.5f, null, GroundMeasurementResults.Bad)]
        [InlineData(3.5f, true, GroundMeasurementResults.Passable)]
        [InlineData(null, false, GroundMeasurementResults.Bad)]
        [InlineData(null, null, null)]
        public void ResultFollowsZeThenZt(float? p_fZe, bool? p_bZt, GroundMeasurementResults? p_gmrExpected)
        {
            Assert.Equal(p_gmrExpected, new GroundMeasurement { ZeMeasurementValue = p_fZe, IsZtConsistent = p_bZt }.Result);
        }

        /// <summary>
        /// The inputs 10, 6 and 4 give 60. The value is null if any input is missing or if the
        /// chassis grounding is 0.
        /// </summary>
        [Theory]
        [InlineData(10f, 6f, 4f, 60)]
        [InlineData(null, 6f, 4f, null)]
        [InlineData(10f, null, 4f, null)]
        [InlineData(10f, 6f, null, null)]
        [InlineData(0f, 6f, 4f, null)]
        public void CouplingCoefficientValueIsAPercentageOfTheChassis(float? p_fChassis, float? p_fLV, float? p_fCoupling, int? p_nExpected)
        {
            Assert.Equal(p_nExpected, new GroundMeasurement { ChassisGrounding = p_fChassis, GlobalGroundingLV = p_fLV, CouplingCoefficient = p_fCoupling }.CouplingCoefficientValue);
        }

        /// <summary>
        /// Creation times 179 and 181 days back fall on either side of the 180-day limit.
        /// </summary>
        [Theory]
        [InlineData(179, false)]
        [InlineData(181, true)]
        public void IsOldAfter180Days(int p_nDays, bool p_bOld)
        {
            Assert.Equal(p_bOld, new GroundMeasurement { CreationTime = DateTime.Now.AddDays(-p_nDays) }.IsOld);
        }

        private static IEnumerable<Element> Descendants(Element p_eRoot)
        {
            // Depth-first walk of the logical tree, root included. It finds the Entry nested
            // inside the FloatEdit.
            return new[] { p_eRoot }.Concat(((IElementController)p_eRoot).LogicalChildren.SelectMany(Descendants));
        }
    }
}
