// Stand-in for Prism.Navigation's INavigationService, IInitialize, INavigationAware and the
// GoBackAsync tuple extension (Prism.Forms, not served).
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigation of one page (the page whose view model received it).
    /// </summary>
    public interface INavigationService
    {
        Task NavigateAsync(string p_strName);
        Task NavigateAsync(string p_strName, INavigationParameters p_npParameters);
        Task GoBackAsync();
        Task GoBackAsync(INavigationParameters p_npParameters);
    }

    /// <summary>
    /// Called once on a page created by a navigation, before it is shown.
    /// </summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters p_npParameters);
    }

    /// <summary>
    /// Called on the page left and on the page reached by every navigation.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters p_npParameters);
        void OnNavigatedTo(INavigationParameters p_npParameters);
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>
        /// Goes back with the given key/value pairs as parameters.
        /// </summary>
        public static Task GoBackAsync(this INavigationService p_nsService, params (string Key, object Value)[] p_tParameters)
        {
            NavigationParameters l_npParameters = new NavigationParameters();
            foreach ((string Key, object Value) l_tParameter in p_tParameters)
            {
                l_npParameters.Add(l_tParameter.Key, l_tParameter.Value);
            }
            return p_nsService.GoBackAsync(l_npParameters);
        }
    }
}
