// Stands in for Android.Content.Intent and ActivityFlags (Mono.Android).
namespace Android.Content
{
    [System.Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    /// <summary>
    /// A request to start an activity: its action and flags.
    /// </summary>
    public class Intent
    {
        public Intent(string action)
        {
            this.Action = action;
        }

        public string Action { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.Flags |= flags;
            return this;
        }
    }
}
