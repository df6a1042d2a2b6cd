// Stands in for Java.IO.File and Java.Lang.Integer (Mono.Android).
namespace Java.IO
{
    public class File
    {
        private readonly string m_strPath;

        public File(string path)
        {
            this.m_strPath = path;
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(this.m_strPath);

        /// <summary>
        /// The absolute path with "." and ".." removed (links are not resolved here).
        /// </summary>
        public string CanonicalPath => System.IO.Path.GetFullPath(this.m_strPath);
    }
}

namespace Java.Lang
{
    public static class Integer
    {
        public static string ToString(int i)
        {
            return i.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
