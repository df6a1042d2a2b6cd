// Stand-in for Xamarin.Essentials.Location (Xamarin.Essentials package): a WGS84 position and the
// great-circle (haversine) distance between two of them.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unit of a distance.
    /// </summary>
    public enum DistanceUnits
    {
        Kilometers
    }

    /// <summary>
    /// A position in decimal degrees.
    /// </summary>
    public class Location
    {
        private const double MeanEarthRadiusKm = 6371.0;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Haversine distance between two locations.
        /// </summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double l_dLat1 = locationStart.Latitude * Math.PI / 180;
            double l_dLat2 = locationEnd.Latitude * Math.PI / 180;
            double l_dDeltaLat = l_dLat2 - l_dLat1;
            double l_dDeltaLon = (locationEnd.Longitude - locationStart.Longitude) * Math.PI / 180;
            double l_dA = Math.Sin(l_dDeltaLat / 2) * Math.Sin(l_dDeltaLat / 2) + Math.Cos(l_dLat1) * Math.Cos(l_dLat2) * Math.Sin(l_dDeltaLon / 2) * Math.Sin(l_dDeltaLon / 2);
            return MeanEarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(l_dA), Math.Sqrt(1 - l_dA));
        }
    }
}
