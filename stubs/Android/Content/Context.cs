// Stands in for Android.Content.Context (Mono.Android): the host's application context.
using System.Collections.Generic;

namespace Android.Content
{
    /// <summary>
    /// Plain host context: started activities are only recorded, there is no other app to run.
    /// </summary>
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Stand-in only: the intents handed to StartActivity, in order.
        /// </summary>
        public List<Intent> StartedActivities { get; } = new List<Intent>();

        public void StartActivity(Intent intent)
        {
            this.StartedActivities.Add(intent);
        }
    }
}
