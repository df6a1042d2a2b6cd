// Stands in for Xamarin.Forms.Maps.MapSpan (Xamarin.Forms.Maps package, not served).
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A region of the map: its centre and its height/width in degrees. Equal spans have equal values.
    /// </summary>
    public sealed class MapSpan
    {
        /// <summary>
        /// Kilometers per degree of latitude (mean earth radius 6371 km).
        /// </summary>
        private const double m_dKmPerDegree = 6371.0 * Math.PI / 180.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            this.Center = center;
            this.LatitudeDegrees = latitudeDegrees;
            this.LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>
        /// Half of the span's smaller side, in meters.
        /// </summary>
        public Distance Radius
        {
            get
            {
                double l_dLatitudeKm = this.LatitudeDegrees * m_dKmPerDegree;
                double l_dLongitudeKm = this.LongitudeDegrees * m_dKmPerDegree * Math.Cos(this.Center.Latitude * Math.PI / 180.0);
                return new Distance(1000.0 * Math.Min(l_dLatitudeKm, l_dLongitudeKm) / 2.0);
            }
        }

        /// <summary>
        /// The span whose smaller side is twice the radius, centred on the given position.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double l_dLatitudeDegrees = 2.0 * radius.Meters / 1000.0 / m_dKmPerDegree;
            double l_dLongitudeDegrees = l_dLatitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180.0);
            return new MapSpan(center, l_dLatitudeDegrees, l_dLongitudeDegrees);
        }

        public override bool Equals(object obj)
        {
            MapSpan l_msOther = obj as MapSpan;
            return l_msOther != null && this.Center.Equals(l_msOther.Center)
                && this.LatitudeDegrees == l_msOther.LatitudeDegrees && this.LongitudeDegrees == l_msOther.LongitudeDegrees;
        }

        public override int GetHashCode()
        {
            return this.Center.GetHashCode() ^ this.LatitudeDegrees.GetHashCode() ^ this.LongitudeDegrees.GetHashCode();
        }

        public static bool operator ==(MapSpan left, MapSpan right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(MapSpan left, MapSpan right)
        {
            return !(left == right);
        }
    }
}
