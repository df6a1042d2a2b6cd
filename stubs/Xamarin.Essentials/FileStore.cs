// Helper of the Preferences and SecureStorage stand-ins (Xamarin.Essentials package): a key/value
// store kept in an XML file of the data folder, so the values survive a restart.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value strings kept in one file of the data folder.
    /// </summary>
    internal class FileStore
    {
        #region Fields

        private readonly string m_strFileName;
        private readonly object m_oLock = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Store in the file of the given name under the data folder.
        /// </summary>
        /// <param name="p_strFileName">File name</param>
        public FileStore(string p_strFileName)
        {
            m_strFileName = p_strFileName;
        }

        #endregion

        #region Get / Set

        /// <summary>
        /// Value of the key, null when missing.
        /// </summary>
        public string Get(string p_strKey)
        {
            lock (m_oLock)
            {
                Load().TryGetValue(p_strKey, out string l_strValue);
                return l_strValue;
            }
        }

        /// <summary>
        /// Writes the value of the key (null removes it) and saves the file.
        /// </summary>
        public void Set(string p_strKey, string p_strValue)
        {
            lock (m_oLock)
            {
                var l_dicValues = Load();
                if (p_strValue == null)
                {
                    l_dicValues.Remove(p_strKey);
                }
                else
                {
                    l_dicValues[p_strKey] = p_strValue;
                }

                new XDocument(new XElement("Values", l_dicValues.Select((X) => new XElement("Value", new XAttribute("Key", X.Key), X.Value)))).Save(Path.Combine(Platform.DataFolder, m_strFileName));
            }
        }

        #endregion

        #region Load

        private Dictionary<string, string> Load()
        {
            string l_strPath = Path.Combine(Platform.DataFolder, m_strFileName);
            if (!File.Exists(l_strPath))
            {
                return new Dictionary<string, string>();
            }
            return XDocument.Load(l_strPath, LoadOptions.PreserveWhitespace).Root.Elements("Value").ToDictionary((X) => (string)X.Attribute("Key"), (X) => X.Value);
        }

        #endregion
    }
}
