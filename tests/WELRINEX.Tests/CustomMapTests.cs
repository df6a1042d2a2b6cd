/*
 * Tests CustomMap and CustomPin without a renderer. The map mirrors PolygonsSource into
 * MapElements and reports each replaced PinsSource with its old value. A span set by code is
 * recorded as a move, while a span coming from the map is not. Pins raise an event for each
 * change, and SVG icons are rendered at a height set by size and display density.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SkiaSharp;
using WELRINEX.CustomMap;
using Xamarin.Forms.Maps;
using Xunit;

namespace WELRINEX.Tests
{
    /// <summary>
    /// CustomMap and CustomPin.
    /// </summary>
    public class CustomMapTests
    {
        /// <summary>
        /// A 24x48 SVG with a {Fill} placeholder, so icon width is half the height; the renderer
        /// tests use it too.
        /// </summary>
        internal const string Svg = "<svg xmlns='http://www.w3.org/2000/svg' width='24' height='48'><rect width='24' height='48' fill='{Fill}'/></svg>";

        /// <summary>
        /// An empty MapElement, enough to fill PolygonsSource.
        /// </summary>
        private class Shape : MapElement
        {
        }

        [Fact]
        public void MapJob_SourcesSpanAndPinEvents()
        {
            CustomMap.CustomMap l_cmMap = new CustomMap.CustomMap();
            ObservableCollection<CustomPin> l_arcpFirst = new ObservableCollection<CustomPin>();
            List<object> l_arobjOld = new List<object>();
            l_cmMap.PinsSourceChanged += (s, p_arcpOld) => l_arobjOld.Add(p_arcpOld);
            l_cmMap.PinsSource = l_arcpFirst;
            l_cmMap.PinsSource = new ObservableCollection<CustomPin>();
            // The event passes the previous source: null the first time, then the first
            // collection.
            Assert.Equal(new object[] { null, l_arcpFirst }, l_arobjOld);

            l_cmMap.PolygonsSource = new ObservableCollection<MapElement>();
            Shape l_sShape = new Shape();
            l_cmMap.PolygonsSource.Add(l_sShape);
            Assert.Equal(new MapElement[] { l_sShape }, l_cmMap.MapElements);

            MapSpan l_msAsked = MapSpan.FromCenterAndRadius(new Position(46.5, 6.6), new Distance(75));
            l_cmMap.MapDisplaySpan = l_msAsked;
            // Setting the span from code moves the map, and the span asked for is kept as
            // LastMoveToRegion.
            Assert.Same(l_msAsked, l_cmMap.LastMoveToRegion);
            MapSpan l_msShown = new MapSpan(new Position(46.6, 6.7), 0.01, 0.01);
            l_cmMap.SetVisibleRegion(l_msShown);
            // A region reported by the map becomes the bound span.
            Assert.Equal(l_msShown, l_cmMap.MapDisplaySpan);

            CustomPin l_cpPin = new CustomPin();
            List<string> l_arstrEvents = new List<string>();
            l_cpPin.LabelChanged += (s, e) => l_arstrEvents.Add("label");
            l_cpPin.IconImageChanged += (s, e) => l_arstrEvents.Add("icon " + l_cpPin.IconName);
            l_cpPin.PositionChanged += (s, e) => l_arstrEvents.Add("position");
            l_cpPin.Deleted += (s, e) => l_arstrEvents.Add("deleted");
            l_cpPin.Label = "P1";
            l_cpPin.SetSvgIconImage(Svg, 32, "red", new Dictionary<string, string> { { "{Fill}", "#ff0000" } });
            l_cpPin.SetLocation(46.5, 6.6);
            l_cpPin.Delete();
            // One event for each call, in call order; the icon event already sees the new
            // IconName.
            Assert.Equal(new[] { "label", "icon red", "position", "deleted" }, l_arstrEvents);
            using (SKBitmap l_skbIcon = SKBitmap.Decode(l_cpPin.IconImage))
            {
                // {Fill} was replaced with #ff0000, so the rendered pixel is red.
                Assert.Equal(SKColors.Red, l_skbIcon.GetPixel(5, 5));
            }
        }

        [Fact]
        public void SetLocation_IgnoresMovesUnderOneMillionthDegree()
        {
            CustomPin l_cpPin = new CustomPin();
            int l_nMoves = 0;
            l_cpPin.PositionChanged += (s, e) => l_nMoves++;
            l_cpPin.SetLocation(46.5, 6.6);
            l_cpPin.SetLocation(46.5000005, 6.6000005);
            // A move of 0.0000005 degree on both axes raises no event.
            Assert.Equal(1, l_nMoves);
            l_cpPin.SetLocation(46.5, 6.600002);
            // A move of 0.000002 degree in longitude raises one.
            Assert.Equal(2, l_nMoves);
        }

        [Fact]
        public void PolygonsSource_ShownRemovedReplacedResetAndReplacedSource()
        {
            CustomMap.CustomMap l_cmMap = new CustomMap.CustomMap();
            Shape l_sFirst = new Shape(), l_sA = new Shape(), l_sB = new Shape();
            ObservableCollection<MapElement> l_armeOld = new ObservableCollection<MapElement> { l_sFirst };
            l_cmMap.PolygonsSource = l_armeOld;
            l_armeOld.Add(l_sA);
            l_armeOld.Add(l_sB);
            l_armeOld.Remove(l_sA);
            l_armeOld[0] = l_sA;
            // MapElements goes [first] to [first, A, B], then [first, B] after Remove(A);
            // replacing index 0 removes first and appends A, which gives [B, A].
            Assert.Equal(new MapElement[] { l_sB, l_sA }, l_cmMap.MapElements);
            l_cmMap.MapElements.Add(new Shape());
            l_armeOld.Clear();
            // Clear also removes the element added to MapElements directly.
            Assert.Empty(l_cmMap.MapElements);

            // The old collection is still bound here, so A is shown until the source is replaced.
            l_armeOld.Add(l_sA);
            l_cmMap.PolygonsSource = new ObservableCollection<MapElement> { l_sB };
            l_armeOld.Add(l_sFirst);
            // After replacement only the new source's elements are shown, and additions to the old
            // one are ignored.
            Assert.Equal(new MapElement[] { l_sB }, l_cmMap.MapElements);
        }

        [Fact]
        public void MapDisplaySpan_FromTheMapDoesNotMoveIt_NextBoundSpanDoes()
        {
            CustomMap.CustomMap l_cmMap = new CustomMap.CustomMap();
            MapSpan l_msShown = new MapSpan(new Position(46.6, 6.7), 0.01, 0.01);
            l_cmMap.SetVisibleRegion(l_msShown);
            Assert.Equal(l_msShown, l_cmMap.MapDisplaySpan);
            // A region from the map is not recorded as a move.
            Assert.Null(l_cmMap.LastMoveToRegion);

            MapSpan l_msAsked = new MapSpan(new Position(46.6, 6.7), 0.02, 0.02);
            l_cmMap.MapDisplaySpan = l_msAsked;
            Assert.Same(l_msAsked, l_cmMap.LastMoveToRegion);

            // The map shows exactly the span asked: the next bound span still moves it
            l_cmMap.SetVisibleRegion(new MapSpan(new Position(46.6, 6.7), 0.02, 0.02));
            MapSpan l_msNext = new MapSpan(new Position(46.5, 6.6), 0.02, 0.02);
            l_cmMap.MapDisplaySpan = l_msNext;
            Assert.Same(l_msNext, l_cmMap.LastMoveToRegion);
        }

        [Fact]
        public void SvgIcon_HeightIsSizeTimesDensity_WidthKeepsRatio()
        {
            CustomPin l_cpPin = new CustomPin();
            // Byte overload with no replacements; the fill is already set in the SVG text.
            l_cpPin.SetSvgIconImage(System.Text.Encoding.UTF8.GetBytes(Svg.Replace("{Fill}", "blue")), 32, "blue");
            SKImageInfo l_siiIcon = SKBitmap.DecodeBounds(l_cpPin.IconImage);
            double l_dDensity = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            Assert.Equal((int)(32 * l_dDensity), l_siiIcon.Height);
            // Height is 32 times the density and width keeps the SVG's 1:2 ratio; at density 2
            // this is 64 high and 32 wide.
            Assert.Equal((int)(16 * l_dDensity), l_siiIcon.Width);
        }
    }
}
