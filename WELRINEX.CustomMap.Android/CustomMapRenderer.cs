/*
 * Keeps the pins on an Android Google map in step with a CustomMap's PinsSource collection.
 * OnElementChanged stores the Forms element and asks for the native map. Once per element,
 * OnMapReady subscribes to source swaps and copies each source pin into the map's Pins, from which
 * the base renderer builds markers through CreateMarker. Source collection changes then add or
 * remove pins, and each added pin's own events update its marker's icon, position or title, remove
 * it, or set the map's SelectedPin. Every subscription made here is undone when a pin is removed
 * or cleared, or when the element changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using WELRINEX.CustomMap;
using WELRINEX.CustomMap.Android;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]

namespace WELRINEX.CustomMap.Android
{
    /// <summary>
    /// Renderer for android. Primary goal: set pins.
    /// </summary>
    public class CustomMapRenderer : MapRenderer
    {
        /// <summary>
        /// The Forms element being drawn, set in OnElementChanged and read by OnMapReady and every
        /// pin handler. It is null after the old element is released, or when the new element is
        /// not a CustomMap.
        /// </summary>
        private CustomMap m_cmCustomMap;
        /// <summary>
        /// Once set, it stays true until the Forms element changes, so a later OnMapReady of the
        /// same element never subscribes again or re-adds pins.
        /// </summary>
        private bool m_bEventsConfigured;

        public CustomMapRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Returns Android icon from the specified byte array.
        /// </summary>
        private BitmapDescriptor GetIconFromByteArray(byte[] p_arbImage)
        {
            // A pin without an icon image gets the default marker.
            if (p_arbImage == null)
            {
                return null;
            }

            // Decodes the whole array, from offset 0 through its length, into a bitmap for the
            // marker icon.
            var l_bmpImage = global::Android.Graphics.BitmapFactory.DecodeByteArray(p_arbImage, 0, p_arbImage.Length);
            return BitmapDescriptorFactory.FromBitmap(l_bmpImage);
        }

        /// <summary>
        /// Creates a MarkerOptions for the given pin.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin p_pPin)
        {
            // In this renderer, Pins is filled only through AddPin, which takes CustomPin, so each
            // pin reaching here was added as a CustomPin.
            var pin = p_pPin as CustomPin;
            var l_moMarkerOptions = new MarkerOptions();
            l_moMarkerOptions.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            // A null label becomes an empty marker title.
            l_moMarkerOptions.SetTitle(pin.Label ?? String.Empty);

            l_moMarkerOptions.SetIcon(this.GetIconFromByteArray(pin.IconImage));
            // Centres the icon on the pin's position instead of using the marker's default
            // bottom-centre anchor.
            l_moMarkerOptions.Anchor(0.5f, 0.5f); //add offset
            
            return l_moMarkerOptions;
        }

       ///<summary>
       ///Adds the specified pin to the Android MapView
       ///</summary>
        private void AddPin(CustomPin p_cpToAdd)
        {
            // These five handlers match the five that UnsubscribePinEvents detaches, so a pin that
            // leaves the map holds no reference back to this renderer.
            p_cpToAdd.IconImageChanged += this.CustomPin_IconImageChanged;
            p_cpToAdd.PositionChanged += this.CustomPin_PositionChanged;
            p_cpToAdd.Deleted += this.CustomPin_Deleted;
            p_cpToAdd.MarkerClicked += this.CustomPin_Clicked;
            p_cpToAdd.LabelChanged += this.CustomPin_LabelChanged;

            // The base renderer turns the Forms Pins collection into native markers, so this add
            // is what makes the marker appear.
            this.m_cmCustomMap.Pins.Add(p_cpToAdd);
        }

        private void UnsubscribePinEvents(CustomPin p_cpPin)
        {
            p_cpPin.IconImageChanged -= this.CustomPin_IconImageChanged;
            p_cpPin.PositionChanged -= this.CustomPin_PositionChanged;
            p_cpPin.Deleted -= this.CustomPin_Deleted;
            p_cpPin.MarkerClicked -= this.CustomPin_Clicked;
            p_cpPin.LabelChanged -= this.CustomPin_LabelChanged;
        }

        /// <summary>
        /// Removes a pin from the map, if it exists. 
        /// </summary>
        private void RemovePin(CustomPin p_cpOld)
        {
            // Handlers are detached even when the pin is not in Pins. In that case, Remove simply
            // finds nothing to delete.
            this.UnsubscribePinEvents(p_cpOld);
            this.m_cmCustomMap.Pins.Remove(p_cpOld);
        }

        private void SetMarkerImage(Marker p_mToSet, byte[] p_arbImage)
        {
            p_mToSet.SetIcon(GetIconFromByteArray(p_arbImage));
        }

        private void ClearMarkers()
        {
            // Only CustomPin entries carry this renderer's handlers, so other pin types are
            // skipped before the whole collection is emptied.
            foreach (var nativePin in this.m_cmCustomMap.Pins)
            {
                var pin = nativePin as CustomPin;
                if (pin != null)
                {
                    this.UnsubscribePinEvents(pin);
                }
            }
            // This empties the map's Pins only. The PinsSource collection keeps its items.
            this.m_cmCustomMap.Pins.Clear();
        }

        /// <summary>
        /// The event passes the previous collection, because by now PinsSource already refers to
        /// the new one. Detaching must therefore use the argument.
        /// </summary>
        private void CustomMap_PinsSourceChanged(object p_objSender, ObservableCollection<CustomPin> p_arcpOld)
        {
            this.ClearMarkers();
            if (p_arcpOld != null)
            {
                p_arcpOld.CollectionChanged -= this.PinsSource_CollectionChanged;
            }
            // The new source's pins are shown and its changes followed.
            if (this.m_cmCustomMap.PinsSource != null)
            {
                foreach (var pin in this.m_cmCustomMap.PinsSource)
                    this.AddPin(pin);
                this.m_cmCustomMap.PinsSource.CollectionChanged += this.PinsSource_CollectionChanged;
            }
        }

        private void PinsSource_CollectionChanged(object p_objSender, System.Collections.Specialized.NotifyCollectionChangedEventArgs p_nccArgs)
        {
            switch (p_nccArgs.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Add, Remove and Replace handle every item in the batch. Move is not
                    // handled.
                    foreach (var item in p_nccArgs.NewItems)
                        this.AddPin(item as CustomPin);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var item in p_nccArgs.OldItems)
                        this.RemovePin(item as CustomPin);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (var item in p_nccArgs.OldItems)
                        this.RemovePin(item as CustomPin);
                    foreach (var item in p_nccArgs.NewItems)
                        this.AddPin(item as CustomPin);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A Reset event carries no old items, so every pin is dropped from the map
                    // instead of being removed one at a time.
                    this.ClearMarkers();
                    break;
            }
        }

        /// <summary>
        /// Called when the Forms map control changes.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> p_eceArgs)
        {
            // The base call runs first so that Control, the native map view, exists before
            // GetMapAsync is called on it.
            base.OnElementChanged(p_eceArgs);

            if (p_eceArgs.OldElement != null)
            {
                // Teardown of the previous element: its pins and its pin handlers, then its source
                // and swap subscriptions.
                this.ClearMarkers();
                if (this.m_cmCustomMap != null && this.m_cmCustomMap.PinsSource != null)
                {
                    this.m_cmCustomMap.PinsSource.CollectionChanged -= this.PinsSource_CollectionChanged;
                }
                if (this.m_cmCustomMap != null)
                {
                    //pin source may have been cleared. so no pins will get added after that. unsubscribe from the collection
                    this.m_cmCustomMap.PinsSourceChanged -= this.CustomMap_PinsSourceChanged;
                }
                this.m_cmCustomMap = null;
                // The next element's pins and events are set up again once its map is ready.
                this.m_bEventsConfigured = false;
            }

            if (p_eceArgs.NewElement != null)
            {
                m_cmCustomMap = p_eceArgs.NewElement as CustomMap;
                // The renderer is passed as the map-ready callback, so OnMapReady runs once the
                // native map can be used.
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(GoogleMap p_gmMap)
        {
            base.OnMapReady(p_gmMap);
            // GetMapAsync is asked again for each new element. The flag makes sure only the first
            // ready callback after each element change wires events and adds pins.
            if (this.m_bEventsConfigured)
            {
                return;
            }

            this.m_bEventsConfigured = true;
            // The swap handler is attached before the current source is copied, so a later
            // PinsSource replacement is also followed.
            this.m_cmCustomMap.PinsSourceChanged += this.CustomMap_PinsSourceChanged;
            if (this.m_cmCustomMap.PinsSource != null)
            {
                foreach (var pin in this.m_cmCustomMap.PinsSource)
                    this.AddPin(pin);
                this.m_cmCustomMap.PinsSource.CollectionChanged += this.PinsSource_CollectionChanged;
            }
        }

        private void CustomPin_Clicked(object p_objSender, PinClickedEventArgs p_pceArgs)
        {
            var pin = p_objSender as CustomPin;
            // The sender becomes the selected pin. If it is not a CustomPin, the cast gives null
            // and SelectedPin is set to null.
            m_cmCustomMap.SelectedPin = pin;
        }

        private void CustomPin_LabelChanged(object p_objSender, EventArgs p_eaArgs)
        {
            var pin = p_objSender as CustomPin;
            if (pin == null)
                return;

            // Events can fire before the base renderer has built a marker for this pin. In that
            // case, there is nothing to update.
            var l_mMarker = GetMarkerForPin(pin);
            if (l_mMarker == null)
                return;

            // Logs the marker's old title next to the new label before the title is overwritten.
            Trace.WriteLine($"Label change : {l_mMarker.Title} -> {pin.Label}");
            l_mMarker.Title = pin.Label;
        }

        private void CustomPin_IconImageChanged(object p_objSender, EventArgs p_eaArgs)
        {
            var pin = p_objSender as CustomPin;
            var marker = this.GetMarkerForPin(pin);
            if (marker == null)
            {
                return;
            }
            // A null image gives the marker the default icon, through GetIconFromByteArray.
            this.SetMarkerImage(marker, pin.IconImage);
        }

        private void CustomPin_PositionChanged(object p_objSender, EventArgs p_eaArgs)
        {
            var pin = p_objSender as CustomPin;
            var marker = this.GetMarkerForPin(pin);
            if (marker != null)
            {
                // Converts the Forms position to a native LatLng. For example, latitude 48.2 and
                // longitude 16.4 move the marker to LatLng(48.2, 16.4).
                marker.Position = new LatLng(pin.Position.Latitude, pin.Position.Longitude);
            }
        }

        private void CustomPin_Deleted(object p_objSender, EventArgs p_eaArgs)
        {
            // The pin leaves the map's Pins and loses its handlers. It stays in PinsSource.
            this.RemovePin(p_objSender as CustomPin);
        }
    }
}
