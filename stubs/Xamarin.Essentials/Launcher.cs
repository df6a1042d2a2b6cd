// Stand-in for Xamarin.Essentials.Launcher (Xamarin.Essentials package): the phone's viewer app is
// not here, so it prints the file it would open and keeps it in LastOpened (stub-only) for tests.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A file the app hands to another app, read only.
    /// </summary>
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    /// <summary>
    /// A request to open a file in another app.
    /// </summary>
    public class OpenFileRequest
    {
        public OpenFileRequest(string title, ReadOnlyFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; }

        public ReadOnlyFile File { get; }
    }

    /// <summary>
    /// Opens files in the phone's other apps.
    /// </summary>
    public static class Launcher
    {
        /// <summary>
        /// Stub-only: the path of the last file opened, null when none.
        /// </summary>
        public static string LastOpened { get; set; }

        /// <summary>
        /// Opens the file in the app that shows it.
        /// </summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            LastOpened = request.File.FullPath;
            Console.WriteLine("[Launcher] open " + request.File.FullPath + " (" + request.Title + ")");
            return Task.CompletedTask;
        }
    }
}
