/*
 * Xamarin.Forms page code-behind whose constructor only builds the layout declared in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TeldaVel.Views.Controls;
using Prism.Navigation;
using TeldaVel.Properties;
using TeldaVel.Views.Behaviors;

namespace TeldaVel.Views
{
    public partial class DeletePackagesPage : ContentPage
    {
        public DeletePackagesPage()
        {
            // Must run first; it creates the XAML-declared controls, without which the page shows
            // nothing.
            this.InitializeComponent();
        }
    }
}
