// Stands in for Android.Gms.Maps GoogleMap, MapView and IOnMapReadyCallback (Google Play Services Maps).
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>
    /// The native map: the markers it shows; a tap on one raises MarkerClick.
    /// </summary>
    public class GoogleMap
    {
        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker p_mMarker)
            {
                this.Marker = p_mMarker;
            }

            public Marker Marker { get; }
        }

        private readonly List<Marker> m_armMarkers = new List<Marker>();

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        /// <summary>
        /// Stand-in only: the markers on the map.
        /// </summary>
        public IReadOnlyList<Marker> Markers => this.m_armMarkers;

        public Marker AddMarker(MarkerOptions options)
        {
            Marker l_mMarker = new Marker(options, this);
            this.m_armMarkers.Add(l_mMarker);
            return l_mMarker;
        }

        internal void RemoveMarker(Marker p_mMarker)
        {
            this.m_armMarkers.Remove(p_mMarker);
        }

        /// <summary>
        /// Stand-in only: the user taps the marker.
        /// </summary>
        public void ClickMarker(Marker p_mMarker)
        {
            this.MarkerClick?.Invoke(this, new MarkerClickEventArgs(p_mMarker));
        }
    }

    /// <summary>
    /// The view showing a GoogleMap. The map is ready at once on this host.
    /// </summary>
    public class MapView
    {
        private readonly GoogleMap m_gmMap = new GoogleMap();

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            callback.OnMapReady(this.m_gmMap);
        }
    }
}
