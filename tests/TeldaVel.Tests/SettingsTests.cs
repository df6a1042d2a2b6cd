/*
 * Drives the settings page through the host, checking the status image of the SFTP user name and
 * password as each value is typed. On leaving the page, only a valid value is saved. The next
 * package load then connects with the saved values. A theory runs the view model's validity checks
 * over a table of values.
 */
using TeldaVel.Services;
using TeldaVel.ViewModels;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Réglages SFTP, et la validité du nom d'utilisateur et du mot de passe
    /// </summary>
    public class SettingsTests : HostTest
    {
        [Fact]
        public void SettingsAreCheckedSavedOnLeavingAndUsedByTheNextConnection()
        {
            Start();
            WaitUntil(() => WaitForPage<MainPageViewModel>().IsLoaded, "chargée");
            OpenMenu(0);
            var l_spvmSettings = WaitForPage<SettingsPageViewModel>();
            Host.Set("SFTPUserName", "ab");
            // Two letters are too short for a user name.
            Assert.Equal("Failed", l_spvmSettings.SFTPUserNameStatusImage);
            Host.Set("SFTPUserName", "teldavel");
            Host.Set("SFTPPassword", "abc");
            Assert.Equal("Succeed", l_spvmSettings.SFTPUserNameStatusImage);
            // "abc" is an invalid password even while the user name is valid.
            Assert.Equal("Failed", l_spvmSettings.SFTPPasswordStatusImage);
            Host.Back();
            WaitUntil(() => Settings.GetSFTPUserNameAsync().Result == "teldavel", "nom enregistré");
            // Waiting for idle means any save has finished, so the null check that follows is
            // meaningful.
            Host.WaitIdle();
            // The invalid password was not saved; only the valid user name was.
            Assert.Null(Settings.GetSFTPPasswordAsync().Result);

            OpenMenu(0);
            l_spvmSettings = WaitForPage<SettingsPageViewModel>();
            // Reopening the page shows the saved user name.
            Assert.Equal("teldavel", l_spvmSettings.SFTPUserName);
            Host.Set("SFTPPassword", "abcd1234");
            Assert.Equal("Succeed", l_spvmSettings.SFTPPasswordStatusImage);

            // L'œil montre le mot de passe, caché de nouveau 2 s plus tard
            bool IsHidden() => ((Xamarin.Forms.Entry)Host.CurrentPage.FindByName("m_txtSFTPPassword")).IsPassword;
            Host.Touch("m_imgShowHidePassword");
            // IsHidden is read on the main thread through Host.Main.Invoke.
            Assert.False(Host.Main.Invoke(IsHidden));
            // While shown, the password appears as plain text in the page description.
            Assert.Contains("abcd1234", Host.DescribeCurrentPage());
            WaitUntil(IsHidden, "mot de passe caché");
            Host.Back();
            WaitUntil(() => Settings.GetSFTPPasswordAsync().Result == "abcd1234", "mot de passe enregistré");

            // La connexion suivante les utilise : la liste des packages du serveur arrive
            OpenMenu(1);
            var l_lpvmLoad = WaitForPage<LoadPackagesPageViewModel>();
            // Loading only succeeds if the saved name and password were used, and the server lists
            // one package.
            WaitUntil(() => l_lpvmLoad.PackageDescriptions.Count == 1 && !l_lpvmLoad.IsBusy, "liste du serveur");
            Assert.False(l_lpvmLoad.HasError);
        }

        [Theory]
        [InlineData(null, false, false)]
        [InlineData("ab", false, false)]
        [InlineData("user01", true, false)]
        [InlineData("abcd1234", true, true)]
        [InlineData("abc 1234", false, true)]
        [InlineData("        ", false, false)]
        [InlineData("abcdefghijklmnopqrstuvwxyzabcdefghijklmnopqrstuvwxy", false, false)]
        public void UserNameAndPasswordValidity(string p_strValue, bool p_bUserNameValid, bool p_bPasswordValid)
        {
            // Built without navigation, on a fresh EssentialsApplicationSettings.
            var l_spvmSettings = new SettingsPageViewModel(null, new EssentialsApplicationSettings()) { SFTPUserName = p_strValue, SFTPPassword = p_strValue };
            Assert.Equal(p_bUserNameValid ? "Succeed" : "Failed", l_spvmSettings.SFTPUserNameStatusImage);
            Assert.Equal(p_bPasswordValid ? "Succeed" : "Failed", l_spvmSettings.SFTPPasswordStatusImage);
        }
    }
}
