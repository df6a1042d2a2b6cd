/*
 * Opens each of the six main menu entries in turn from the main page. Each time it checks the
 * popup's text and that the matching page becomes the current page, then goes back.
 */
using System;
using System.Linq;
using TeldaVel.ViewModels;
using TeldaVel.Views;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// Menu principal
    /// </summary>
    public class MenuTests : HostTest
    {
        [Fact]
        public void EachMenuEntryClosesThePopupAndOpensItsPage()
        {
            var l_artPages = new[] { typeof(SettingsPage), typeof(LoadPackagesPage), typeof(OpenPackagePage), typeof(SendDataPage), typeof(DeletePackagesPage), typeof(SupportPage) };
            Start();
            WaitUntil(() => WaitForPage<MainPageViewModel>().IsLoaded, "chargée");
            for (var l_nIndex = 0; l_nIndex < l_artPages.Length; l_nIndex++)
            {
                Host.Tap("MainMenuCommand");
                WaitForPage<MainMenuPopupPageViewModel>();
                var l_strMenu = Host.DescribeCurrentPage();
                // The page description has one '#' per menu item, so splitting yields one more
                // part than there are items.
                Assert.Equal(6, l_strMenu.Split('#').Length - 1);
                Assert.Contains(new[] { Properties.Resources.SettingsMenu, Properties.Resources.LoadPackagesMenu, Properties.Resources.OpenPackageMenu,
                    Properties.Resources.SendDataMenu, Properties.Resources.DeletePackagesMenu, Properties.Resources.SupportMenu }[l_nIndex], l_strMenu);

                Host.Select("SelectedMenuItem", l_nIndex);
                WaitUntil(() => l_artPages[l_nIndex].IsInstanceOfType(Host.CurrentPage), "page " + l_artPages[l_nIndex].Name);
                Host.WaitIdle();
                // The stack must hold only the main page and the target page, so the popup must be
                // gone and the page pushed once. WaitIdle lets navigation finish first.
                Assert.Equal(new[] { typeof(MainPage), l_artPages[l_nIndex] }, Host.Main.Invoke(() => Host.App.MainPage.Navigation.NavigationStack.Select((X) => X.GetType()).ToArray()));

                Host.Back();
                WaitForPage<MainPageViewModel>();
            }
        }
    }
}
