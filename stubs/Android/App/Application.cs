// Stands in for Android.App.Application (Mono.Android).
namespace Android.App
{
    public class Application
    {
        /// <summary>
        /// The application context of the host.
        /// </summary>
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}
