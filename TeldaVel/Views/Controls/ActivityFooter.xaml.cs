/*
 * Code-behind for a compiled-XAML content view whose layout is defined in its markup.
 */
using TeldaVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityFooter : ContentView
    {
        public ActivityFooter()
        {
            // Builds the view's elements from the compiled XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
