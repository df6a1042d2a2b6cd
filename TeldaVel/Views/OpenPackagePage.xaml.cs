/*
 * Xamarin.Forms content page whose layout is defined in its XAML markup.
 */
using TeldaVel.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views
{
    public partial class OpenPackagePage : ContentPage
    {
        public OpenPackagePage()
        {
            // Loads the XAML layout; named controls are unavailable before this call.
            InitializeComponent();
        }
    }
}
