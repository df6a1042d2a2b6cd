// Stands in for Xamarin.Forms.Maps.Pin (Xamarin.Forms.Maps package, not served).
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A marked position on a map, with a bindable label.
    /// </summary>
    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            nameof(Label), typeof(string), typeof(Pin), default(string));

        /// <summary>
        /// Raised when the pin's marker is tapped on the map.
        /// </summary>
        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Position Position { get; set; }

        /// <summary>
        /// Called by the platform renderer when the pin's marker is tapped.
        /// </summary>
        public void SendMarkerClick()
        {
            this.MarkerClicked?.Invoke(this, new PinClickedEventArgs());
        }
    }
}
