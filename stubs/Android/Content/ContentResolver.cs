// Stands in for Android.Content.ContentResolver (Mono.Android).
using System.Collections.Generic;

namespace Android.Content
{
    /// <summary>
    /// Plain media index: every picture file is taken as having one row, and each delete is recorded.
    /// </summary>
    public class ContentResolver
    {
        /// <summary>
        /// Stand-in only: the selection arguments of each Delete call, in order.
        /// </summary>
        public List<string> DeletedRows { get; } = new List<string>();

        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            this.DeletedRows.Add(string.Join(",", selectionArgs));
            return 1;
        }
    }
}
