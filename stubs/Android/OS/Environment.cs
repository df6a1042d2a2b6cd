// Stands in for Android.OS.Environment (Mono.Android): external storage under a folder the host names.
namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryPictures = "Pictures";

        /// <summary>
        /// Stand-in only: the folder the host uses as external storage.
        /// </summary>
        public static string ExternalStorageRootPath { get; set; }

        public static string ExternalStorageState => "mounted";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(ExternalStorageRootPath, type));
        }
    }
}
