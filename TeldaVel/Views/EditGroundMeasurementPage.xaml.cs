/*
 * Code-behind for a tabbed page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditGroundMeasurementPage : TabbedPage
    {
        public EditGroundMeasurementPage()
        {
            // Builds the page from its XAML; without this call the page has no tabs.
            InitializeComponent();
        }
    }
}
