// Stands in for Android.Media.ExifInterface (Mono.Android): plain, the attributes are not written.
namespace Android.Media
{
    public class ExifInterface
    {
        public ExifInterface(string filename)
        {
        }

        public void SetAttribute(string tag, string value)
        {
        }

        public void SaveAttributes()
        {
        }
    }
}
