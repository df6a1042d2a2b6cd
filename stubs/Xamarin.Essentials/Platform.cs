// Stand-in for Xamarin.Essentials.Platform (Xamarin.Essentials package): the host hands over
// its data folder and its main thread here (stub-only Init, the phone's Init takes an Activity).
using System;
using System.IO;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Set-up of the Essentials stand-in by the host.
    /// </summary>
    public static class Platform
    {
        #region Fields

        private static string m_strDataFolder;
        private static SynchronizationContext m_scMain;
        private static Thread m_thMain;

        #endregion

        #region Init

        /// <summary>
        /// Stub-only: called by the host ON its main thread after it installed its
        /// SynchronizationContext. Preferences and SecureStorage are kept in files of the folder.
        /// </summary>
        /// <param name="p_strDataFolder">Folder of the application's data (created if missing)</param>
        public static void Init(string p_strDataFolder)
        {
            Directory.CreateDirectory(p_strDataFolder);
            m_strDataFolder = p_strDataFolder;
            m_scMain = SynchronizationContext.Current;
            m_thMain = Thread.CurrentThread;
        }

        #endregion

        #region Internal accessors

        /// <summary>
        /// Data folder given to Init.
        /// </summary>
        internal static string DataFolder => m_strDataFolder ?? throw new InvalidOperationException("Xamarin.Essentials.Platform.Init was not called");

        /// <summary>
        /// Main thread given to Init.
        /// </summary>
        internal static Thread MainThreadObject => m_thMain ?? throw new InvalidOperationException("Xamarin.Essentials.Platform.Init was not called");

        /// <summary>
        /// SynchronizationContext of the main thread given to Init.
        /// </summary>
        internal static SynchronizationContext MainContext => m_scMain ?? throw new InvalidOperationException("Xamarin.Essentials.Platform.Init was called without a SynchronizationContext");

        #endregion
    }
}
