// Stands in for Android.Gms.Maps.Model (Google Play Services Maps): markers and their icons.
namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            // This stub stores both values as given, unlike the Google Maps LatLng, which clamps
            // latitude to -90..90 and wraps longitude into -180..180.
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    /// <summary>
    /// A marker icon: here the bitmap it shows.
    /// </summary>
    public class BitmapDescriptor
    {
        public BitmapDescriptor(Android.Graphics.Bitmap p_bmpImage)
        {
            this.Bitmap = p_bmpImage;
        }

        /// <summary>
        /// Stand-in only: the image shown.
        /// </summary>
        public Android.Graphics.Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image)
        {
            return new BitmapDescriptor(image);
        }
    }

    public class MarkerOptions
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        /// <summary>
        /// Without a call to Anchor, both anchor values stay 0 here, the top-left corner, unlike
        /// Google Maps, whose default marker anchor is (0.5, 1), the bottom centre.
        /// </summary>
        public float AnchorU { get; private set; }
        public float AnchorV { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            this.Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            this.Title = title;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            this.Icon = icon;
            return this;
        }

        public MarkerOptions Anchor(float u, float v)
        {
            this.AnchorU = u;
            this.AnchorV = v;
            return this;
        }
    }

    /// <summary>
    /// A marker shown on a GoogleMap.
    /// </summary>
    public class Marker
    {
        private readonly GoogleMap m_gmMap;

        internal Marker(MarkerOptions p_moOptions, GoogleMap p_gmMap)
        {
            this.m_gmMap = p_gmMap;
            this.Title = p_moOptions.Title;
            this.Position = p_moOptions.Position;
            this.Icon = p_moOptions.Icon;
            this.AnchorU = p_moOptions.AnchorU;
            this.AnchorV = p_moOptions.AnchorV;
        }

        public string Title { get; set; }
        public LatLng Position { get; set; }

        /// <summary>
        /// Stand-in only: the icon and anchor shown.
        /// </summary>
        public BitmapDescriptor Icon { get; private set; }
        public float AnchorU { get; }
        public float AnchorV { get; }

        public void SetIcon(BitmapDescriptor icon)
        {
            this.Icon = icon;
        }

        /// <summary>
        /// Takes the marker off its map.
        /// </summary>
        public void Remove()
        {
            this.m_gmMap.RemoveMarker(this);
        }
    }
}
