// Stands in for Android.Media.ExifInterface (Mono.Android): attributes kept in memory only.
using System.Collections.Generic;

namespace Android.Media
{
    public class ExifInterface
    {
        private readonly Dictionary<string, string> m_dicAttributes = new Dictionary<string, string>();

        public ExifInterface(string filename)
        {
        }

        public void SetAttribute(string tag, string value)
        {
            this.m_dicAttributes[tag] = value;
        }

        public void SaveAttributes()
        {
        }
    }
}
