// Stand-in for Rg.Plugins.Popup's PopupPage (Rg.Plugins.Popup package, not served): a ContentPage
// with an Animation; it is navigated like any page (pushed on the NavigationPage).
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// Page shown over the current one; here a plain ContentPage.
    /// </summary>
    public class PopupPage : ContentPage
    {
        #region Properties
        /// <summary>
        /// Animation played when the popup appears and disappears (kept, not played: no platform).
        /// </summary>
        public ScaleAnimation Animation { get; set; }
        #endregion
    }
}
