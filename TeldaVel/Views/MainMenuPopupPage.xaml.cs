/*
 * Code-behind for a XAML popup page whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPopupPage
    {
        public MainMenuPopupPage ()
        {
            // Loads the XAML layout; must run before the page is shown.
            InitializeComponent ();
        }
    }
}
