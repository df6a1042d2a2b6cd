/*
 * Edits the SFTP user name and password on the settings page and stores them when the page is
 * left. Initialize loads both values from the application settings on the main thread and only
 * then sets m_bIsLoaded, so the loaded values do not count as edits. After that, each setter
 * change refreshes the matching status image and sets a changed flag. OnNavigatedFrom writes back
 * only the values whose flag is set.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using Prism.Navigation;

using TeldaVel.Properties;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
	public class SettingsPageViewModel : BaseActivityViewModel
	{

		//============================================================
		// PROPERTIES -- BACKING FIELDS
		//============================================================

		IApplicationSettings m_asSettings;

		string m_strSFTPUserName;
		string m_strSFTPPassword;

		bool m_bIsLoaded = false;

		bool m_bSFTPUserNameChanged = false;
		bool m_bSFTPPasswordChanged = false;

		//============================================================
		// CONSTRUCTOR
		//============================================================

		public SettingsPageViewModel(INavigationService navigationService, IApplicationSettings p_asSettings) : base(navigationService)
		{
			Title = App.Description;

			m_asSettings = p_asSettings;
		}

		//============================================================
		// PROPERTIES -- PUBLIC -- SFTP USER NAME
		//============================================================

		public string SFTPUserName
		{
			get { return m_strSFTPUserName; }
			set
			{
				if (SetProperty(ref m_strSFTPUserName, value))
				{
					// The status image depends on the value, so it is refreshed whenever the value
					// changes. Whether the user name is valid is decided by the settings service.
					RaisePropertyChanged("SFTPUserNameStatusImage");

					if (m_bIsLoaded)
						m_bSFTPUserNameChanged = true;
				}
			}
		}

		public string SFTPUserNameStatusImage { get { return GetSucceedFailedImageName(m_asSettings.GetIsUsernameValid(SFTPUserName)); } }

		//============================================================
		// PROPERTIES -- PUBLIC -- SFTP PASSWORD
		//============================================================

		public string SFTPPassword
		{
			get { return m_strSFTPPassword; }
			set
			{
				if (SetProperty(ref m_strSFTPPassword, value))
				{
					RaisePropertyChanged("SFTPPasswordStatusImage");

					if (m_bIsLoaded)
						m_bSFTPPasswordChanged = true;
				}
			}
		}

		public string SFTPPasswordStatusImage { get { return GetSucceedFailedImageName(IsPasswordValid(SFTPPassword)); } }

		//============================================================
		// METHODS -- PRIVATE
		//============================================================

		bool IsPasswordValid(string p_strValue)
		{
			// A password is valid only when it is not blank and is exactly 8 characters long.
			// "abc" is invalid and "abcd1234" is valid; eight spaces fail the blank check first.
			if (string.IsNullOrWhiteSpace(p_strValue))
				return false;

			return p_strValue.Length == 8;
		}

		string GetSucceedFailedImageName(bool p_bSucceed)
		{
			return p_bSucceed ? "Succeed" : "Failed";
		}

		//============================================================
		// METHODS -- PUBLIC -- OVERRIDE Initialize
		//============================================================

		public override void Initialize(INavigationParameters p_npParameters)
		{
			base.Initialize(p_npParameters);

			Device.BeginInvokeOnMainThread(async () =>
			{
				SFTPUserName = await m_asSettings.GetSFTPUserNameAsync();
				SFTPPassword = await m_asSettings.GetSFTPPasswordAsync();

				m_bIsLoaded = true;
			});
		}

		//============================================================
		// METHODS -- PUBLIC -- OVERRIDE OnNavigatedFrom
		//============================================================

		public override void OnNavigatedFrom(INavigationParameters p_npParameters)
		{
			base.OnNavigatedFrom(p_npParameters);

			// This work is not awaited, so navigation goes on while the values are written.
			System.Threading.Tasks.Task.Run(async () =>
			{
				// The user name is saved whenever it changed, with no validity check. The password
				// is saved only if it also passes IsPasswordValid, so an edited but invalid
				// password leaves the stored one unchanged.
				if (m_bSFTPUserNameChanged)
					await m_asSettings.SetSFTPUserNameAsync(SFTPUserName);

				if (m_bSFTPPasswordChanged && IsPasswordValid(SFTPPassword))
					await m_asSettings.SetSFTPPasswordAsync(SFTPPassword);
			});
		}

	} // End of Class

} // End of Namespace
