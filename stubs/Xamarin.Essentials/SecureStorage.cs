// Stand-in for Xamarin.Essentials.SecureStorage (Xamarin.Essentials package): values kept (plain)
// in a file of the data folder given to Platform.Init.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Secret values that survive a restart.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly FileStore m_fsStore = new FileStore("SecureStorage.xml");

        /// <summary>
        /// Value of the key, null when missing.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(m_fsStore.Get(key));

        /// <summary>
        /// Writes the value of the key.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            m_fsStore.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
