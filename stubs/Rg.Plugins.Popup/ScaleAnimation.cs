// Stand-in for Rg.Plugins.Popup's ScaleAnimation (Rg.Plugins.Popup package, not served): holds the
// values MainMenuPopupPage.xaml sets.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Scale animation of a popup page.
    /// </summary>
    public class ScaleAnimation
    {
        #region Properties
        /// <summary>Duration of the appearing animation (ms).</summary>
        public uint DurationIn { get; set; }
        /// <summary>Duration of the disappearing animation (ms).</summary>
        public uint DurationOut { get; set; }
        /// <summary>Scale the popup starts from.</summary>
        public double ScaleIn { get; set; }
        /// <summary>Scale the popup ends at.</summary>
        public double ScaleOut { get; set; }
        /// <summary>Easing of the appearing animation.</summary>
        public Easing EasingIn { get; set; }
        /// <summary>Easing of the disappearing animation.</summary>
        public Easing EasingOut { get; set; }
        /// <summary>Whether the background fades too.</summary>
        public bool HasBackgroundAnimation { get; set; }
        #endregion
    }
}
