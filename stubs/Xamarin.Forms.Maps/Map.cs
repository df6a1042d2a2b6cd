// Stands in for Xamarin.Forms.Maps.Map (Xamarin.Forms.Maps package, not served).
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A map view. The platform renderer draws Pins and MapElements, moves the camera on
    /// MoveToRegion and reports the region it then shows through SetVisibleRegion.
    /// </summary>
    public class Map : View
    {
        /// <summary>
        /// MessagingCenter message sent by MoveToRegion, with the requested span.
        /// </summary>
        public const string MoveToRegionMessageName = "MapMoveToRegion";

        private MapSpan m_msVisibleRegion;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public ObservableCollection<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        /// <summary>
        /// The last region asked for, so a renderer attached later can still apply it.
        /// </summary>
        public MapSpan LastMoveToRegion { get; private set; }

        /// <summary>
        /// The region the map shows, as reported by the renderer.
        /// </summary>
        public MapSpan VisibleRegion
        {
            get { return this.m_msVisibleRegion; }
        }

        /// <summary>
        /// Asks the renderer to show the given region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            this.LastMoveToRegion = mapSpan;
            MessagingCenter.Send(this, MoveToRegionMessageName, mapSpan);
        }

        /// <summary>
        /// Called by the renderer with the region the map shows after a camera move.
        /// </summary>
        public void SetVisibleRegion(MapSpan p_msRegion)
        {
            if (p_msRegion == this.m_msVisibleRegion)
            {
                return;
            }

            this.m_msVisibleRegion = p_msRegion;
            this.OnPropertyChanged(nameof(this.VisibleRegion));
        }
    }
}
