// Stand-in for Prism.Services.IPageDialogService / PageDialogService (Prism.Forms, not served).
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    /// <summary>
    /// Alerts shown by the current page.
    /// </summary>
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string p_strTitle, string p_strMessage, string p_strCancelButton);
        Task<bool> DisplayAlertAsync(string p_strTitle, string p_strMessage, string p_strAcceptButton, string p_strCancelButton);
    }

    /// <summary>
    /// Shows the alerts through DisplayAlert of the page on top of the main NavigationPage.
    /// </summary>
    public class PageDialogService : IPageDialogService
    {
        #region Methods
        public Task DisplayAlertAsync(string p_strTitle, string p_strMessage, string p_strCancelButton)
            => CurrentPage().DisplayAlert(p_strTitle, p_strMessage, p_strCancelButton);

        public Task<bool> DisplayAlertAsync(string p_strTitle, string p_strMessage, string p_strAcceptButton, string p_strCancelButton)
            => CurrentPage().DisplayAlert(p_strTitle, p_strMessage, p_strAcceptButton, p_strCancelButton);

        private static Page CurrentPage() => ((NavigationPage)Application.Current.MainPage).CurrentPage;
        #endregion
    }
}
