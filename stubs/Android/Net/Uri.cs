// Stands in for Android.Net.Uri (Mono.Android): plain, nothing reads it on this host.
namespace Android.Net
{
    public class Uri
    {
    }
}
