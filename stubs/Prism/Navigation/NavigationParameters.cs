// Stand-in for Prism.Navigation.INavigationParameters / NavigationParameters (Prism.Forms, not served).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    /// <summary>
    /// Key/value pairs handed from the page left to the page reached.
    /// </summary>
    public interface INavigationParameters
    {
        void Add(string p_strKey, object p_objValue);
        bool ContainsKey(string p_strKey);
        T GetValue<T>(string p_strKey);
    }

    /// <summary>
    /// Parameters of one navigation (keys compared ordinally, first one found wins).
    /// </summary>
    public class NavigationParameters : INavigationParameters, IEnumerable
    {
        #region Attributes
        private readonly List<KeyValuePair<string, object>> m_lEntries = new List<KeyValuePair<string, object>>();
        #endregion

        #region Methods
        public void Add(string p_strKey, object p_objValue) => m_lEntries.Add(new KeyValuePair<string, object>(p_strKey, p_objValue));

        public bool ContainsKey(string p_strKey) => m_lEntries.Any(l_kvEntry => l_kvEntry.Key == p_strKey);

        /// <summary>
        /// Value of the key (null when the key is missing).
        /// </summary>
        public T GetValue<T>(string p_strKey) => (T)m_lEntries.FirstOrDefault(l_kvEntry => l_kvEntry.Key == p_strKey).Value;

        /// <summary>
        /// Enumeration (makes the collection initializer possible).
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => m_lEntries.GetEnumerator();
        #endregion
    }
}
