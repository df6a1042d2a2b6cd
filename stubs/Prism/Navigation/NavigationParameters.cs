// Stand-in for Prism.Navigation.INavigationParameters / NavigationParameters (Prism.Forms, not served).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    /// <summary>
    /// Key/value pairs handed from the page left to the page reached.
    /// </summary>
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string p_strKey, object p_objValue);
        bool ContainsKey(string p_strKey);
        T GetValue<T>(string p_strKey);
    }

    /// <summary>
    /// Parameters of one navigation (keys compared ordinally, first one found wins).
    /// </summary>
    public class NavigationParameters : INavigationParameters
    {
        #region Attributes
        private readonly List<KeyValuePair<string, object>> m_lEntries = new List<KeyValuePair<string, object>>();
        #endregion

        #region Methods
        public void Add(string p_strKey, object p_objValue) => m_lEntries.Add(new KeyValuePair<string, object>(p_strKey, p_objValue));

        public bool ContainsKey(string p_strKey) => m_lEntries.Any(l_kvEntry => l_kvEntry.Key == p_strKey);

        /// <summary>
        /// Value of the key converted to T; default(T) when the key is missing or its value null.
        /// </summary>
        public T GetValue<T>(string p_strKey)
        {
            object l_objValue = m_lEntries.FirstOrDefault(l_kvEntry => l_kvEntry.Key == p_strKey).Value;
            if (l_objValue == null)
            {
                return default(T);
            }
            return l_objValue is T l_tValue ? l_tValue : (T)Convert.ChangeType(l_objValue, typeof(T));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => m_lEntries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion
    }
}
