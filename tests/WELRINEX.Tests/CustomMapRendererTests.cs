/*
 * Tests CustomMapRenderer through the native map it builds: each test gets a fresh CustomMap and
 * renderer, and Show sets PinsSource before attaching the map with SetElement. Titles reads the
 * titles of the native markers in order. The tests check one marker per pin, updates when a pin
 * changes, and removal of markers when pins leave or the source is cleared or replaced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Gms.Maps.Model;
using WELRINEX.CustomMap;
using WELRINEX.CustomMap.Android;
using Xamarin.Forms.Maps;
using Xunit;

namespace WELRINEX.Tests
{
    /// <summary>
    /// CustomMapRenderer on the stand-in GoogleMap.
    /// </summary>
    public class CustomMapRendererTests
    {
        private readonly CustomMap.CustomMap m_cmMap = new CustomMap.CustomMap();
        /// <summary>
        /// Built on Application.Context, as every renderer here is.
        /// </summary>
        private readonly CustomMapRenderer m_cmrRenderer = new CustomMapRenderer(Android.App.Application.Context);

        private static CustomPin Pin(string p_strLabel, double p_dLatitude)
        {
            CustomPin l_cpPin = new CustomPin { Label = p_strLabel, Position = new Position(p_dLatitude, 6.6) };
            // The shared SVG at size 32, named "green", with {Fill} set to green.
            l_cpPin.SetSvgIconImage(CustomMapTests.Svg, 32, "green", new Dictionary<string, string> { { "{Fill}", "green" } });
            return l_cpPin;
        }

        private ObservableCollection<CustomPin> Show(params CustomPin[] p_arcpPins)
        {
            // The source is set before SetElement, so the renderer finds these pins already
            // present when it attaches.
            this.m_cmMap.PinsSource = new ObservableCollection<CustomPin>(p_arcpPins);
            this.m_cmrRenderer.SetElement(this.m_cmMap);
            // Returned so tests can add, remove or clear pins afterwards.
            return this.m_cmMap.PinsSource;
        }

        private List<string> Titles()
        {
            // Copied to a list so titles come back in marker order.
            return new List<Marker>(this.m_cmrRenderer.NativeMap.Markers).ConvertAll(m => m.Title);
        }

        [Fact]
        public void RendererJob_MarkersPerPinAndTapSelects()
        {
            CustomPin l_cpSecond = Pin("P2", 46.6);
            this.Show(Pin("P1", 46.5), l_cpSecond);

            Assert.Equal(new[] { "P1", "P2" }, this.Titles());
            Marker l_mMarker = this.m_cmrRenderer.GetMarkerForPin(l_cpSecond);
            Assert.Equal(46.6, l_mMarker.Position.Latitude);
            // The marker bitmap has the same size as the pin's encoded icon.
            Assert.Equal(SkiaSharp.SKBitmap.DecodeBounds(l_cpSecond.IconImage).Size, l_mMarker.Icon.Bitmap.SkiaBitmap.Info.Size);
            // The icon is anchored at its centre.
            Assert.Equal((0.5f, 0.5f), (l_mMarker.AnchorU, l_mMarker.AnchorV));

            this.m_cmrRenderer.NativeMap.ClickMarker(l_mMarker);
            // Clicking a marker selects the pin it belongs to.
            Assert.Same(l_cpSecond, this.m_cmMap.SelectedPin);
        }

        [Fact]
        public void PinChanges_UpdateTheirMarker()
        {
            // Added before its icon is set: the default marker
            CustomPin l_cpPin = new CustomPin { Label = "P1", Position = new Position(46.5, 6.6) };
            this.Show(l_cpPin);
            Marker l_mMarker = this.m_cmrRenderer.GetMarkerForPin(l_cpPin);
            // A pin without an icon gets a marker with a null Icon.
            Assert.Null(l_mMarker.Icon);

            l_cpPin.Label = "P1 bis";
            l_cpPin.SetLocation(46.7, 6.8);
            l_cpPin.SetSvgIconImage(CustomMapTests.Svg, 16, "red", new Dictionary<string, string> { { "{Fill}", "red" } });

            // The same marker object picks up each change to the pin.
            Assert.Equal("P1 bis", l_mMarker.Title);
            Assert.Equal((46.7, 6.8), (l_mMarker.Position.Latitude, l_mMarker.Position.Longitude));
            Assert.NotNull(l_mMarker.Icon);
        }

        [Fact]
        public void RemovedAndDeletedPins_LoseTheirMarkerAndEvents()
        {
            CustomPin l_cpFirst = Pin("P1", 46.5), l_cpSecond = Pin("P2", 46.6);
            ObservableCollection<CustomPin> l_arcpPins = this.Show(l_cpFirst, l_cpSecond, Pin("P3", 46.7));

            l_arcpPins.Remove(l_cpFirst);
            l_cpSecond.Delete();
            l_cpFirst.Label = "ghost";

            // A pin removed from the collection and a pin deleted through Delete both lose their
            // marker.
            Assert.Equal(new[] { "P3" }, this.Titles());
            // A later label change on the removed pin does not bring a marker back.
            Assert.Null(this.m_cmrRenderer.GetMarkerForPin(l_cpFirst));
        }

        [Fact]
        public void ClearedSource_RemovesEveryMarker()
        {
            ObservableCollection<CustomPin> l_arcpPins = this.Show(Pin("P1", 46.5), Pin("P2", 46.6));
            l_arcpPins.Clear();
            // Clear removes all markers.
            Assert.Empty(this.m_cmrRenderer.NativeMap.Markers);
            l_arcpPins.Add(Pin("P3", 46.7));
            // The collection is still followed after Clear.
            Assert.Equal(new[] { "P3" }, this.Titles());
        }

        [Fact]
        public void ReplacedSource_ShowsTheNewPinsOnly()
        {
            ObservableCollection<CustomPin> l_arcpOld = this.Show(Pin("P1", 46.5));
            this.m_cmMap.PinsSource = new ObservableCollection<CustomPin> { Pin("N1", 46.6) };
            l_arcpOld.Add(Pin("P2", 46.7));
            this.m_cmMap.PinsSource.Add(Pin("N2", 46.8));
            // Pins added to the old collection after the switch are not shown.
            Assert.Equal(new[] { "N1", "N2" }, this.Titles());
        }
    }
}
