/*
 * Code-behind for a settings page whose SFTP password entry has a tappable show/hide icon. Tapping
 * toggles masking and swaps the icon, and a reveal is masked again after two seconds. On UWP,
 * focus and text events move the icon 20 units from its XAML margin while the entry is focused and
 * non-empty.
 */
namespace TeldaVel.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class SettingsPage : Xamarin.Forms.ContentPage
    {
        private Xamarin.Forms.Thickness m_tNormalMargin;
        private Xamarin.Forms.Thickness m_tOffsetMargin;
        private TeldaVel.Views.Converters.SVGResourceNameToImageSourceConverter m_scSVGConverter;

        public SettingsPage()
		{
            InitializeComponent();
            // Read after InitializeComponent so the XAML margin is captured; the offset adds 20 on
            // the right only, e.g. Right 5 becomes 25.
            m_tNormalMargin = m_imgShowHidePassword.Margin;
            m_tOffsetMargin = new Xamarin.Forms.Thickness(m_tNormalMargin.Left, m_tNormalMargin.Top, m_tNormalMargin.Right + 20, m_tNormalMargin.Bottom);
        }

        private void HidePassword(Xamarin.Forms.Image p_imgLinked, Xamarin.Forms.Entry p_ePassword, bool p_bHidePassword)
        {
            // Skips the icon reload when the entry already has the requested state, so a late
            // timer call does nothing.
            if (p_ePassword.IsPassword == p_bHidePassword)
            {
                return;
            }
            p_ePassword.IsPassword = p_bHidePassword;
            // Created on first use and reused afterwards.
            if (m_scSVGConverter == null)
            {
                m_scSVGConverter = new TeldaVel.Views.Converters.SVGResourceNameToImageSourceConverter();
            }
            // Shows "Eye" while masked and "EyeBlind" while visible; the image height goes in as
            // the converter parameter.
            p_imgLinked.Source = (Xamarin.Forms.ImageSource)m_scSVGConverter.Convert(
                m_txtSFTPPassword.IsPassword ? "Eye" : "EyeBlind",
                null,
                p_imgLinked.HeightRequest,
                null
            );
        }

		private void AdaptShowHideImageMargin()
		{
			if (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP)
			{
				return;
			}
			if (string.IsNullOrEmpty(m_txtSFTPPassword.Text) || !m_txtSFTPPassword.IsFocused)
			{
				m_imgShowHidePassword.Margin = m_tNormalMargin;
				return;
			}
			m_imgShowHidePassword.Margin = m_tOffsetMargin;
		}

		private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
		{
			Xamarin.Forms.Image l_imgSender = sender as Xamarin.Forms.Image;
            HidePassword(l_imgSender, m_txtSFTPPassword, !m_txtSFTPPassword.IsPassword);
			if (!m_txtSFTPPassword.IsPassword)
			{
				// A one-shot timer re-masks the entry: returning false stops it repeating.
				Xamarin.Forms.Device.StartTimer(System.TimeSpan.FromSeconds(2d), () =>
				{
					HidePassword(l_imgSender, m_txtSFTPPassword, true);
					return false;
				});
			}
		}

		private void m_txtSFTPPassword_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			AdaptShowHideImageMargin();
		}

		private void m_txtSFTPPassword_UnFocused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			AdaptShowHideImageMargin();
		}

		private void m_txtSFTPPassword_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			AdaptShowHideImageMargin();
		}
	}
}
