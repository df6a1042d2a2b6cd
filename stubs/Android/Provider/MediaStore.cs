// Stands in for Android.Provider.MediaStore (Mono.Android).
namespace Android.Provider
{
    public static class MediaStore
    {
        public const string IntentActionStillImageCamera = "android.media.action.STILL_IMAGE_CAMERA";

        public static class Files
        {
            public static Android.Net.Uri GetContentUri(string volumeName)
            {
                // volumeName is ignored and an empty Uri is returned, unlike Android, which builds
                // that volume's files URI.
                return new Android.Net.Uri();
            }
        }
    }
}
