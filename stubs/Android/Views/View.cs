// Stands in for Android.Views.View (Mono.Android).
namespace Android.Views
{
    public class View
    {
        public View(Android.Content.Context context)
        {
        }
    }
}
