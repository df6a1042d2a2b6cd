// Stands in for Android.Net.Uri (Mono.Android).
namespace Android.Net
{
    public class Uri
    {
        private readonly string m_strUri;

        public Uri(string p_strUri)
        {
            this.m_strUri = p_strUri;
        }

        public override string ToString()
        {
            return this.m_strUri;
        }
    }
}
