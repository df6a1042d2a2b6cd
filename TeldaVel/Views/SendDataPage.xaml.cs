/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendDataPage : ContentPage
    {
        public SendDataPage()
        {
            // Builds the controls declared in the XAML before anything else touches them.
            InitializeComponent();
        }
    }
}
