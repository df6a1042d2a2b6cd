using System.IO;
using System.Linq;
using TeldaVel.ViewModels;
using Xunit;

namespace TeldaVel.Tests
{
    /// <summary>
    /// J1 : démarrage
    /// </summary>
    public class StartTests : HostTest
    {
        [Fact]
        public void FreshStartShowsDescriptionAndNoPackage()
        {
            Start();
            var l_mpvmMain = WaitForPage<MainPageViewModel>();
            WaitUntil(() => l_mpvmMain.IsLoaded, "chargée");
            var l_strPage = Host.DescribeCurrentPage();
            Assert.Contains(App.Description, l_strPage);
            Assert.Contains(Properties.Resources.NoPackage, l_strPage);
            Assert.False(l_mpvmMain.IsSafeMode);
        }
    }
}
