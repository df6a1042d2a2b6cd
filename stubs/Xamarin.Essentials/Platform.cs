// Stand-in for Xamarin.Essentials.Platform (Xamarin.Essentials package): the host hands over
// its data folder and its main thread here (stub-only Init, the phone's Init takes an Activity).
using System.IO;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Set-up of the Essentials stand-in by the host.
    /// </summary>
    public static class Platform
    {
        #region Init

        /// <summary>
        /// Stub-only: called by the host ON its main thread after it installed its
        /// SynchronizationContext. Preferences and SecureStorage are kept in files of the folder.
        /// </summary>
        /// <param name="p_strDataFolder">Folder of the application's data (created if missing)</param>
        public static void Init(string p_strDataFolder)
        {
            Directory.CreateDirectory(p_strDataFolder);
            DataFolder = p_strDataFolder;
            MainContext = SynchronizationContext.Current;
            MainThreadObject = Thread.CurrentThread;
        }

        #endregion

        #region Internal accessors

        /// <summary>
        /// Data folder given to Init.
        /// </summary>
        internal static string DataFolder { get; private set; }

        /// <summary>
        /// Main thread given to Init.
        /// </summary>
        internal static Thread MainThreadObject { get; private set; }

        /// <summary>
        /// SynchronizationContext of the main thread given to Init.
        /// </summary>
        internal static SynchronizationContext MainContext { get; private set; }

        #endregion
    }
}
