/*
 * Code-behind of the main content page, which only loads its XAML.
 */
using Xamarin.Forms;

namespace TeldaVel.Views
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
