/*
 * Tests the map and search rules on plain models and on a main view model built without services,
 * with no host started. Poles are built directly, with optional coordinates and a Datamatrix. Most
 * tests are theories whose inline rows list each input case with its expected result: pin icon,
 * bounds, centre text, barcode cleaning, coordinate system detection, Swiss/WGS84 conversion and
 * distance.
 */
using System;
using System.Collections.Generic;
using TeldaVel.Models;
using TeldaVel.ViewModels;
using WELRINEX.CustomMap;
using Xamarin.Forms.Maps;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Règles de la carte et de la recherche : couleurs des pions, enveloppe, texte du
    /// centre, codes-barres, systèmes de coordonnées et distances
    /// </summary>
    public class MapRuleTests
    {
        /// <summary>
        /// Pied aux coordonnées données
        /// </summary>
        private static Pole NewPole(float? p_fX, float? p_fY, string p_strDatamatrix = null)
        {
            return new Pole { ID = Guid.NewGuid(), CoordinateX = p_fX, CoordinateY = p_fY, Datamatrix = p_strDatamatrix };
        }

        /// <summary>
        /// View model de la page principale, sans services
        /// </summary>
        private static MainPageViewModel NewMainPageViewModel() => new MainPageViewModel(null, null, null, null, null, null);

        /// <summary>
        /// Rows in order: no measurement gives white; Ze 1 gives green; Ze 3.5 with a consistent Zt
        /// gives light green; Ze 3.5 with no Zt gives orange; an impossible measurement gives blue;
        /// a possible one with neither value gives gray.
        /// </summary>
        [Theory]
        [InlineData(false, null, null, true, "IconWhite")]
        [InlineData(true, 1f, false, true, "IconGreen")]
        [InlineData(true, 3.5f, true, true, "IconLightGreen")]
        [InlineData(true, 3.5f, null, true, "IconOrange")]
        [InlineData(true, null, null, false, "IconBlue")]
        [InlineData(true, null, null, true, "IconGray")]
        public void PinColourFollowsLastMeasurementResult(bool p_bMeasured, float? p_fZe, bool? p_bZtConsistent, bool p_bPossible, string p_strIcon)
        {
            var l_pPole = NewPole(46.5f, 6.8f);
            var l_lstMeasurements = new List<GroundMeasurement>();
            if (p_bMeasured)
            {
                l_lstMeasurements.Add(new GroundMeasurement { PoleID = l_pPole.ID, ZeMeasurementValue = p_fZe, IsZtConsistent = p_bZtConsistent, IsMeasurementPossible = p_bPossible });
            }
            l_pPole.AssignGroundMeasurements(l_lstMeasurements);
            var l_cpPin = new CustomPin { Tag = l_pPole };

            NewMainPageViewModel().UpdatePinIcon(l_cpPin);

            Assert.Equal(p_strIcon, l_cpPin.IconName);
            Assert.NotEmpty(l_cpPin.IconImage);
        }

        [Fact]
        public void BoundsCentreAndRadiusCoverPolesWithCoordinates()
        {
            // A pole without coordinates adds nothing to the bounds, so a list of only such poles
            // has none. In the next call, the third pole is likewise skipped.
            Assert.Null(Base2DCoordinatesItem.GetBounds(new[] { NewPole(null, null) }));

            var l_rBounds = Base2DCoordinatesItem.GetBounds(new[] { NewPole(46.0f, 7.0f), NewPole(46.02f, 7.01f), NewPole(null, null) }).Value;
            var l_pCentre = Base2DCoordinatesItem.GetCenter(l_rBounds);

            // The centre is the middle of the bounds: (46.0 + 46.02) / 2 = 46.01 and (7.0 + 7.01)
            // / 2 = 7.005. The radius is half of sqrt(2224² + 773²) ≈ 2354 m, which gives 1177 m.
            Assert.Equal(46.01, l_pCentre.X, 4);
            Assert.Equal(7.005, l_pCentre.Y, 4);
            // Demi-diagonale : 2224 m en latitude, 773 m en longitude
            Assert.Equal(1177, Base2DCoordinatesItem.GetRadius(l_rBounds), 0);
        }

        [Fact]
        public void CentreTextShowsDecimalAndDegreesMinutesSeconds()
        {
            var l_mpvmMain = NewMainPageViewModel();
            // With no displayed span yet, the centre text is null.
            Assert.Null(l_mpvmMain.MapCenterCoordinates);

            l_mpvmMain.MapDisplaySpan = new MapSpan(new Position(45.5125, 6.80041), 0.01, 0.01);

            // The decimal part uses string.Format with the current culture, as the view model
            // does, so the separator matches. In the second line, 45.5125° is 45° plus 30.75
            // minutes, that is 30' and 45".
            Assert.Equal(string.Format("{0:0.00000}, {1:0.00000}\n45°30'45\"00, 06°48'01\"04", 45.5125, 6.80041), l_mpvmMain.MapCenterCoordinates);
        }

        /// <summary>
        /// Cleaning trims spaces and drops leading zeros, so "  00123 " becomes "123". A scan
        /// matches when it equals the cleaned Datamatrix, as "000123" and "0TV0103" show. A blank
        /// scan cleans to "" and does not match "0". A null scan stays null and matches nothing.
        /// </summary>
        [Theory]
        [InlineData("  00123 ", "123", "000123", true)]
        [InlineData("TV0103", "TV0103", "0TV0103", true)]
        [InlineData(" ", "", "0", false)]
        [InlineData("1010", "1010", "101", false)]
        [InlineData(null, null, "101", false)]
        public void BarcodeIsCleanedAndMatched(string p_strScanned, string p_strCleaned, string p_strDatamatrix, bool p_bMatches)
        {
            Assert.Equal(p_strCleaned, Pole.CleanBarcode(p_strScanned));
            Assert.Equal(p_bMatches, NewPole(null, null, p_strDatamatrix).MatchBarcode(p_strScanned));
        }

        /// <summary>
        /// Each row has exactly one expected system, taken from the magnitude of the values. A pole
        /// without coordinates belongs to none.
        /// </summary>
        [Theory]
        [InlineData(550600f, 168700f, true, false, false)]
        [InlineData(2550850f, 1168820f, false, true, false)]
        [InlineData(46.6712f, 6.7981f, false, false, true)]
        [InlineData(null, null, false, false, false)]
        public void CoordinateSystemIsDetectedFromRanges(float? p_fX, float? p_fY, bool p_bLV03, bool p_bLV95, bool p_bWGS84)
        {
            var l_pPole = NewPole(p_fX, p_fY);
            Assert.Equal(new[] { p_bLV03, p_bLV95, p_bWGS84 }, new[] { l_pPole.IsLV03SwissCoordSystem, l_pPole.IsLV95SwissCoordSystem, l_pPole.IsWGS84CoordSystem });
        }

        /// <summary>
        /// The swapped pair and the LV95 form must give the same point as the LV03 pair (700000,
        /// 100000).
        /// </summary>
        [Theory]
        [InlineData(700000f, 100000f)]
        [InlineData(100000f, 700000f)]
        [InlineData(2700000f, 1100000f)]
        public void SwissCoordinatesConvertBothWays(float p_fX, float p_fY)
        {
            // Point d'exemple de swisstopo : 46°02'38.87" N, 8°43'49.79" E
            var l_pfWGS84 = Base2DCoordinatesItem.GetWGS84Coordinates(p_fX, p_fY, null);
            Assert.Equal(46.04413, l_pfWGS84.X, 4);
            Assert.Equal(8.73050, l_pfWGS84.Y, 4);

            // The reverse conversion only has to come back within 2 m of the starting coordinates.
            var l_pfLV03 = Base2DCoordinatesItem.GetLV03SwissCoordinates(46.04413, 8.73050, null);
            Assert.InRange(l_pfLV03.X, 699998f, 700002f);
            Assert.InRange(l_pfLV03.Y, 99998f, 100002f);
        }

        [Fact]
        public void DistancesArePlaneInSwissAndGreatCircleInWGS84()
        {
            var l_pSwiss = NewPole(600000f, 200000f);
            var l_pWGS84 = NewPole(46.0f, 7.0f);

            // Swiss coordinates are in metres, so offsets of 300 and 400 give the plane distance
            // 500.
            Assert.Equal(500f, l_pSwiss.GetDistance(NewPole(600300f, 200400f)).Value, 3);
            // A step of 0.01° in latitude is about 1112 m along a great circle.
            Assert.Equal(1112f, l_pWGS84.GetDistance(new Position(46.01, 7.0)).Value, 0);
            Assert.InRange(NewPole(700000f, 100000f).GetDistance(new Position(46.04413, 8.73050)).Value, 0f, 2f);
            Assert.InRange(NewPole(2700000f, 1100000f).GetDistance(new Position(46.04413, 8.73050)).Value, 0f, 2f);
            // A missing position on either side gives null, not zero.
            Assert.Null(l_pWGS84.GetDistance(NewPole(null, null)));
            Assert.Null(NewPole(null, null).GetDistance(new Position(46.0, 7.0)));

            // Systèmes différents : comparés par la position WGS84
            Assert.InRange(NewPole(700000f, 100000f).GetDistance(NewPole(46.04413f, 8.73050f)).Value, 0f, 2f);
            Assert.InRange(NewPole(46.04413f, 8.73050f).GetDistance(NewPole(2700000f, 1100000f)).Value, 0f, 2f);
            // The LV95 point is converted to WGS84 before comparing. Offsets of 300 and 400 m
            // still give about 500 m.
            Assert.InRange(NewPole(2700000f, 1100000f).GetDistance(NewPole(700300f, 100400f)).Value, 498f, 502f);
        }
    }
}
