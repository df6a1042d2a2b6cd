// Stands in for Xamarin.Forms.Maps.Android.MapRenderer (Xamarin.Forms.Maps.Android): the base
// renderer showing a Map's Pins as markers of a GoogleMap.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    public abstract class MapRenderer : IOnMapReadyCallback
    {
        /// <summary>
        /// Width over height of the portrait phone screen the map fills.
        /// </summary>
        private const double m_dScreenAspect = 9.0 / 16.0;

        private readonly Dictionary<Pin, Marker> m_dicMarkers = new Dictionary<Pin, Marker>();

        protected MapRenderer(Context context)
        {
        }

        public Map Element { get; private set; }

        public MapView Control { get; private set; }

        /// <summary>
        /// Public here so a host can reach the map it shows (e.g. to tap a marker).
        /// </summary>
        public GoogleMap NativeMap { get; private set; }

        /// <summary>
        /// Attaches the renderer to its map element.
        /// </summary>
        public void SetElement(Map p_mElement)
        {
            this.Element = p_mElement;
            this.OnElementChanged(new ElementChangedEventArgs<Map>(null, p_mElement));
        }

        /// <summary>
        /// Public here so a host can find the marker of a pin (null when it has none).
        /// </summary>
        public Marker GetMarkerForPin(Pin p_pPin)
        {
            Marker l_mMarker;
            return this.m_dicMarkers.TryGetValue(p_pPin, out l_mMarker) ? l_mMarker : null;
        }

        /// <summary>
        /// Stand-in only: the user drags or pinches the map until it shows the given region.
        /// </summary>
        public void MoveCameraByUser(MapSpan p_msRegion)
        {
            this.Element.SetVisibleRegion(p_msRegion);
        }

        /// <summary>
        /// Creates the native view and follows the new element's pins and region requests (each
        /// renderer is given one element on this host).
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Map> p_eceArgs)
        {
            this.Control = new MapView();
            p_eceArgs.NewElement.Pins.CollectionChanged += this.Pins_CollectionChanged;
            MessagingCenter.Subscribe<Map, MapSpan>(this, Map.MoveToRegionMessageName, (p_mSender, p_msSpan) => this.MoveToRegion(p_msSpan), p_eceArgs.NewElement);
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap p_gmMap)
        {
            this.OnMapReady(p_gmMap);
        }

        /// <summary>
        /// Shows the element's pins and its last requested region.
        /// </summary>
        protected virtual void OnMapReady(GoogleMap p_gmMap)
        {
            this.NativeMap = p_gmMap;
            p_gmMap.MarkerClick += this.NativeMap_MarkerClick;
            this.AddMarkers(this.Element.Pins);
            if (this.Element.LastMoveToRegion != null)
            {
                this.MoveToRegion(this.Element.LastMoveToRegion);
            }
        }

        protected abstract MarkerOptions CreateMarker(Pin p_pPin);

        private void AddMarkers(IEnumerable<Pin> p_arpPins)
        {
            foreach (Pin l_pPin in p_arpPins)
            {
                this.m_dicMarkers[l_pPin] = this.NativeMap.AddMarker(this.CreateMarker(l_pPin));
            }
        }

        private void RemoveMarkers(IEnumerable<Pin> p_arpPins)
        {
            foreach (Pin l_pPin in p_arpPins)
            {
                Marker l_mMarker = this.GetMarkerForPin(l_pPin);
                if (l_mMarker != null)
                {
                    l_mMarker.Remove();
                    this.m_dicMarkers.Remove(l_pPin);
                }
            }
        }

        private void Pins_CollectionChanged(object p_objSender, NotifyCollectionChangedEventArgs p_nccArgs)
        {
            if (p_nccArgs.Action == NotifyCollectionChangedAction.Reset)
            {
                this.RemoveMarkers(new List<Pin>(this.m_dicMarkers.Keys));
                this.AddMarkers(this.Element.Pins);
                return;
            }

            if (p_nccArgs.OldItems != null)
            {
                this.RemoveMarkers(System.Linq.Enumerable.Cast<Pin>(p_nccArgs.OldItems));
            }
            if (p_nccArgs.NewItems != null)
            {
                this.AddMarkers(System.Linq.Enumerable.Cast<Pin>(p_nccArgs.NewItems));
            }
        }

        private void NativeMap_MarkerClick(object p_objSender, GoogleMap.MarkerClickEventArgs p_mceArgs)
        {
            foreach (KeyValuePair<Pin, Marker> l_kvpEntry in this.m_dicMarkers)
            {
                if (l_kvpEntry.Value == p_mceArgs.Marker)
                {
                    l_kvpEntry.Key.SendMarkerClick();
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the camera so the whole requested span fits a portrait screen, and reports the
        /// region then shown: the span widened or heightened to the screen's 9:16 aspect.
        /// </summary>
        private void MoveToRegion(MapSpan p_msRequested)
        {
            double l_dCosLatitude = Math.Cos(p_msRequested.Center.Latitude * Math.PI / 180.0);
            double l_dWidth = p_msRequested.LongitudeDegrees * l_dCosLatitude;
            double l_dHeight = p_msRequested.LatitudeDegrees;
            if (l_dWidth / l_dHeight > m_dScreenAspect)
            {
                l_dHeight = l_dWidth / m_dScreenAspect;
            }
            else
            {
                l_dWidth = l_dHeight * m_dScreenAspect;
            }

            this.Element.SetVisibleRegion(new MapSpan(p_msRequested.Center, l_dHeight, l_dWidth / l_dCosLatitude));
        }
    }
}
