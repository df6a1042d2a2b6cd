// Stands in for Xamarin.Forms.Maps.Position (Xamarin.Forms.Maps package, not served).
namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A latitude/longitude pair in degrees, compared by value.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}
