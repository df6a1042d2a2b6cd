/*
 * Extends the Xamarin.Forms map with bindable properties for a selected pin, a pin collection, a
 * collection of map shapes and a two-way display span. Assigning PolygonsSource copies its shapes
 * into MapElements and subscribes to its change notifications, which Polygons_CollectionChanged
 * then mirrors onto the map. Assigning PinsSource only raises PinsSourceChanged, leaving pin
 * display to whoever handles that event. The display span runs both ways: VisibleRegion changes
 * are written into MapDisplaySpan under a flag that keeps the callback from moving the map, while
 * spans set from outside call MoveToRegion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace WELRINEX.CustomMap
{
    public class CustomMap : Map
    {
        /// <summary>
        /// Raised after PinsSource changes; the argument is the previous collection, or null if
        /// there was none, so handlers read the new one from PinsSource.
        /// </summary>
        public event EventHandler<ObservableCollection<CustomPin>> PinsSourceChanged;

        /// <summary>
        /// Two-way bindable; this class never reads or writes it itself, so it only carries what
        /// bindings and other code put in it.
        /// </summary>
        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(
            "SelectedPin", typeof(CustomPin), typeof(CustomMap), default(CustomPin), BindingMode.TwoWay);

        public CustomPin SelectedPin
        {
            get { return (CustomPin)GetValue(SelectedPinProperty); }
            set { SetValue(SelectedPinProperty, value); }
        }

        /// <summary>
        /// One-way, so the map never writes it back; a changed value runs OnPinsSourceChanged.
        /// </summary>
        public static readonly BindableProperty PinsSourceProperty = BindableProperty.Create(
            "PinsSource", typeof(ObservableCollection<CustomPin>), typeof(CustomMap), default(ObservableCollection<CustomPin>),
            BindingMode.OneWay, propertyChanged: OnPinsSourceChanged);

        public ObservableCollection<CustomPin> PinsSource
        {
            get { return (ObservableCollection<CustomPin>)GetValue(PinsSourceProperty); }
            set { SetValue(PinsSourceProperty, value); }
        }

        /// <summary>
        /// Holds the shapes to show; a changed value runs OnPolygonsSourceChanged, which moves the
        /// subscription from the old collection to the new one.
        /// </summary>
        public static readonly BindableProperty PolygonsSourceProperty = BindableProperty.Create(
            "PolygonsSource", typeof(ObservableCollection<MapElement>), typeof(CustomMap), default(ObservableCollection<MapElement>),
            BindingMode.OneWay, propertyChanged: OnPolygonsSourceChanged);

        public ObservableCollection<MapElement> PolygonsSource
        {
            get { return (ObservableCollection<MapElement>)GetValue(PolygonsSourceProperty); }
            set { SetValue(PolygonsSourceProperty, value); }
        }

        /// <summary>
        /// Set only while OnPropertyChanged copies VisibleRegion into MapDisplaySpan, telling
        /// OnMapDisplaySpanChanged that the span came from the map itself and must not be sent back
        /// through MoveToRegion.
        /// </summary>
        private bool m_bIsUpdatingMapDisplaySpanFromMapPosition;
        /// <summary>
        /// Two-way so a bound view model both sees the region the map shows and can move the map by
        /// assigning a span.
        /// </summary>
        public static readonly BindableProperty MapDisplaySpanProperty =
            BindableProperty.Create(
                nameof(MapDisplaySpan),
                typeof(MapSpan),
                typeof(CustomMap),
                default(MapSpan),
                BindingMode.TwoWay,
                propertyChanged: OnMapDisplaySpanChanged);

        public MapSpan MapDisplaySpan
        {
            get => (MapSpan)GetValue(MapDisplaySpanProperty);
            set => SetValue(MapDisplaySpanProperty, value);
        }

        /// <summary>
        /// Mirrors VisibleRegion changes reported by the base map into MapDisplaySpan; without the
        /// flag, each update would call MoveToRegion with the region the map already shows.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals("VisibleRegion"))
            {
                this.m_bIsUpdatingMapDisplaySpanFromMapPosition = true;
                SetValue(MapDisplaySpanProperty, this.VisibleRegion);
                // Cleared here as well, since a span equal to the current one raises no callback.
                this.m_bIsUpdatingMapDisplaySpanFromMapPosition = false;
            }
        }

        /// <summary>
        /// Mirrors item changes of the current PolygonsSource onto MapElements. Reset empties
        /// MapElements entirely, and Replace removes the old items before adding the new ones. Move
        /// is not among the cases, so reordering the source leaves the map as it is.
        /// </summary>
        private void Polygons_CollectionChanged(object p_objSender, NotifyCollectionChangedEventArgs p_nccArgs)
        {
            switch (p_nccArgs.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    {
                        this.MapElements.Clear();
                        break;
                    }
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (MapElement oNewMapElement in p_nccArgs.NewItems)
                        {
                            this.MapElements.Add(oNewMapElement);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (MapElement oRemovedMapElement in p_nccArgs.OldItems)
                        {
                            this.MapElements.Remove(oRemovedMapElement);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        foreach (MapElement oRemovedMapElement in p_nccArgs.OldItems)
                        {
                            this.MapElements.Remove(oRemovedMapElement);
                        }
                        foreach (MapElement oNewMapElement in p_nccArgs.NewItems)
                        {
                            this.MapElements.Add(oNewMapElement);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Only forwards the change as an event; no pins are added to or removed from the map here.
        /// </summary>
        private static void OnPinsSourceChanged(BindableObject p_objBindable, object p_objOldValue, object p_objNewValue)
        {
            CustomMap oCustomMap = p_objBindable as CustomMap;
            ObservableCollection<CustomPin> oOldValue = p_objOldValue as ObservableCollection<CustomPin>;

            oCustomMap.PinsSourceChanged?.Invoke(oCustomMap, oOldValue);
        }

        /// <summary>
        /// Example: replacing collection A with B unsubscribes from A and removes its shapes, then
        /// subscribes to B and adds its shapes, so later edits to A no longer touch the map.
        /// </summary>
        private static void OnPolygonsSourceChanged(BindableObject p_objBindable, object p_objOldValue, object p_objNewValue)
        {
            CustomMap oCustomMap = p_objBindable as CustomMap;
            ObservableCollection<MapElement> oOldValue = p_objOldValue as ObservableCollection<MapElement>;
            ObservableCollection<MapElement> oNewValue = p_objNewValue as ObservableCollection<MapElement>;

            // Detach from the old collection first, so its later changes no longer reach this map,
            // and take its shapes off the map; the new collection's shapes are shown.
            if (oOldValue != null)
            {
                oOldValue.CollectionChanged -= oCustomMap.Polygons_CollectionChanged;
                foreach (MapElement oOldMapElement in oOldValue)
                {
                    oCustomMap.MapElements.Remove(oOldMapElement);
                }
            }

            if (oNewValue != null)
            {
                oNewValue.CollectionChanged += oCustomMap.Polygons_CollectionChanged;
                foreach (MapElement oNewMapElement in oNewValue)
                {
                    oCustomMap.MapElements.Add(oNewMapElement);
                }
            }
        }

        private static void OnMapDisplaySpanChanged(BindableObject p_objBindable, object p_objOldValue, object p_objNewValue)
        {
            // A null span is ignored, so clearing the bound value leaves the map where it is.
            if (p_objNewValue == null)
            {
                return;
            }

            var customMap = p_objBindable as CustomMap;
            // The flag is cleared here and after the map's own SetValue, so only the one change it
            // was set for is skipped. Spans set through bindings afterwards move the map again.
            if (customMap.m_bIsUpdatingMapDisplaySpanFromMapPosition)
            {
                customMap.m_bIsUpdatingMapDisplaySpanFromMapPosition = false;
                return;
            }

            // Reached only for spans set from outside the map, which move the visible region to
            // match.
            var mapSpan = (MapSpan)p_objNewValue;
            customMap.MoveToRegion(mapSpan);
        }
    }
}
