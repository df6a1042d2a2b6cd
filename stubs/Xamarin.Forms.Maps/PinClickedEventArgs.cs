// Stands in for Xamarin.Forms.Maps.PinClickedEventArgs (Xamarin.Forms.Maps package, not served).
using System;

namespace Xamarin.Forms.Maps
{
    public class PinClickedEventArgs : EventArgs
    {
    }
}
