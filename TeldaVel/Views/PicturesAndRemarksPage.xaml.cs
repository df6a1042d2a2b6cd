/*
 * Code-behind for a Xamarin.Forms page compiled from XAML, adding no behavior beyond building its
 * layout.
 */
using TeldaVel.ViewModels;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views {

    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class PicturesAndRemarksPage : ContentPage {
        /// <summary>
        /// InitializeComponent must run first, because it creates the XAML-declared controls.
        /// </summary>
        public PicturesAndRemarksPage()
            => InitializeComponent();
    }
}
