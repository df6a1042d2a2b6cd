// Stand-in for Xamarin.Essentials.Browser (Xamarin.Essentials package): prints what it would open
// and keeps it in LastOpened (stub-only) for tests.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// How the browser is opened.
    /// </summary>
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    /// <summary>
    /// The device's web browser.
    /// </summary>
    public static class Browser
    {
        /// <summary>
        /// Stub-only: the last address opened, null when none.
        /// </summary>
        public static string LastOpened { get; set; }

        /// <summary>
        /// Opens the address in the browser.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            LastOpened = uri;
            Console.WriteLine("[Browser] open " + uri + " (" + launchMode + ")");
            return Task.CompletedTask;
        }
    }
}
