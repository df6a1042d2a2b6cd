// Stand-in for Xamarin.Essentials.Preferences (Xamarin.Essentials package): values kept in a file
// of the data folder given to Platform.Init.
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Application preferences that survive a restart.
    /// </summary>
    public static class Preferences
    {
        private static readonly FileStore m_fsStore = new FileStore("Preferences.xml");

        #region Get

        public static string Get(string key, string defaultValue) => m_fsStore.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue)
        {
            string l_strValue = m_fsStore.Get(key);
            return l_strValue == null ? defaultValue : bool.Parse(l_strValue);
        }

        public static int Get(string key, int defaultValue)
        {
            string l_strValue = m_fsStore.Get(key);
            return l_strValue == null ? defaultValue : int.Parse(l_strValue, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Set

        /// <summary>
        /// Writes the value (null removes the key, as on the phone).
        /// </summary>
        public static void Set(string key, string value) => m_fsStore.Set(key, value);

        public static void Set(string key, bool value) => m_fsStore.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, int value) => m_fsStore.Set(key, value.ToString(CultureInfo.InvariantCulture));

        #endregion
    }
}
