// Stands in for Xamarin.Forms.Maps.MapElement (Xamarin.Forms.Maps package, not served).
namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Base of the shapes drawn on a map.
    /// </summary>
    public abstract class MapElement : Element
    {
    }
}
