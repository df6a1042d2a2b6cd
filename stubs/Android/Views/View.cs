// Stands in for Android.Views.View (Mono.Android): only named by a using alias in 003.
namespace Android.Views
{
    public class View
    {
    }
}
