// Stands in for Xamarin.Forms.Maps.Distance (Xamarin.Forms.Maps package, not served).
namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A length in meters.
    /// </summary>
    public struct Distance
    {
        public Distance(double meters)
        {
            this.Meters = meters;
        }

        public double Meters { get; }
    }
}
