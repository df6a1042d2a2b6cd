// Stand-in for Prism.Navigation.PageNavigationService (Prism.Forms, not served): navigation by page
// name on the NavigationPage, with the Initialize/OnNavigatedFrom/OnNavigatedTo calls of Prism.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using Unity;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigation service of a page's view model (or of the application), on the application's
    /// one NavigationPage.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        #region Attributes
        /// <summary>True while a service pops a page, so that pop is not taken for a system back.</summary>
        private static bool s_bPopping;
        private readonly IUnityContainer m_ucContainer;
        #endregion

        #region Constructors
        public PageNavigationService(IUnityContainer p_ucContainer)
        {
            m_ucContainer = p_ucContainer;
        }
        #endregion

        #region Methods
        public Task NavigateAsync(string p_strName) => NavigateAsync(p_strName, null);

        /// <summary>
        /// "NavigationPage/Name..." makes a new NavigationPage holding these pages the main page;
        /// "Name" pushes the page on the current NavigationPage.
        /// </summary>
        public async Task NavigateAsync(string p_strName, INavigationParameters p_npParameters)
        {
            INavigationParameters l_npParameters = p_npParameters ?? new NavigationParameters();
            NavigationPage l_npNavigation = Application.Current.MainPage as NavigationPage;
            Page l_pFrom = l_npNavigation?.CurrentPage;
            Page l_pTo = null;
            NavigationPage l_npRoot = null;
            foreach (string l_strSegment in p_strName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Page l_pPage = CreatePage(l_strSegment);
                if (l_pPage is NavigationPage l_npNew)
                {
                    // Follows the pops made by the user (system back)
                    l_npNew.Popped += NavigationPage_Popped;
                    l_npNavigation = l_npRoot = l_npNew;
                    continue;
                }
                Call<IInitialize>(l_pPage, l_iTarget => l_iTarget.Initialize(l_npParameters));
                await l_npNavigation.PushAsync(l_pPage);
                l_pTo = l_pPage;
            }
            if (l_npRoot != null)
            {
                Application.Current.MainPage = l_npRoot;
            }
            Call<INavigationAware>(l_pFrom, l_naTarget => l_naTarget.OnNavigatedFrom(l_npParameters));
            Call<INavigationAware>(l_pTo, l_naTarget => l_naTarget.OnNavigatedTo(l_npParameters));
        }

        public Task GoBackAsync() => GoBackAsync(null);

        /// <summary>
        /// Pops the current page; it gets OnNavigatedFrom and the page below OnNavigatedTo.
        /// </summary>
        public async Task GoBackAsync(INavigationParameters p_npParameters)
        {
            NavigationPage l_npNavigation = (NavigationPage)Application.Current.MainPage;
            INavigationParameters l_npParameters = p_npParameters ?? new NavigationParameters();
            Page l_pFrom = l_npNavigation.CurrentPage;
            s_bPopping = true;
            try
            {
                await l_npNavigation.PopAsync();
            }
            finally
            {
                s_bPopping = false;
            }
            Call<INavigationAware>(l_pFrom, l_naTarget => l_naTarget.OnNavigatedFrom(l_npParameters));
            Call<INavigationAware>(l_npNavigation.CurrentPage, l_naTarget => l_naTarget.OnNavigatedTo(l_npParameters));
        }

        /// <summary>
        /// Creates the page registered under the name, with its view model and its tabs' ones.
        /// </summary>
        private Page CreatePage(string p_strName)
        {
            Page l_pPage = (Page)m_ucContainer.Resolve(typeof(object), p_strName);
            if (l_pPage is MultiPage<Page> l_mpPage)
            {
                foreach (Page l_pChild in l_mpPage.Children.Where(l_pChild => ViewModelLocator.GetAutowireViewModel(l_pChild) == null))
                {
                    ViewModelLocator.SetAutowireViewModel(l_pChild, true);
                }
            }
            if (!(l_pPage is NavigationPage) && ViewModelLocator.GetAutowireViewModel(l_pPage) == null)
            {
                ViewModelLocator.SetAutowireViewModel(l_pPage, true);
            }
            return l_pPage;
        }

        /// <summary>
        /// Calls the action on the page's view model and those of its tabs, each object once.
        /// </summary>
        private static void Call<T>(Page p_pPage, Action<T> p_aAction) where T : class
        {
            List<object> l_lTargets = new List<object>();
            CollectTargets(p_pPage, l_lTargets);
            foreach (T l_tTarget in l_lTargets.OfType<T>())
            {
                p_aAction(l_tTarget);
            }
        }

        private static void CollectTargets(Page p_pPage, List<object> p_lTargets)
        {
            object l_objTarget = p_pPage?.BindingContext;
            if (l_objTarget != null && !p_lTargets.Contains(l_objTarget))
            {
                p_lTargets.Add(l_objTarget);
            }
            if (p_pPage is MultiPage<Page> l_mpPage)
            {
                foreach (Page l_pChild in l_mpPage.Children)
                {
                    CollectTargets(l_pChild, p_lTargets);
                }
            }
        }
        #endregion

        #region Event managers
        /// <summary>
        /// System back: the page popped gets OnNavigatedFrom and the page shown OnNavigatedTo, with
        /// new empty parameters.
        /// </summary>
        private static void NavigationPage_Popped(object p_objSender, NavigationEventArgs p_neaArgs)
        {
            if (s_bPopping)
            {
                return;
            }
            NavigationParameters l_npParameters = new NavigationParameters();
            Call<INavigationAware>(p_neaArgs.Page, l_naTarget => l_naTarget.OnNavigatedFrom(l_npParameters));
            Call<INavigationAware>(((NavigationPage)p_objSender).CurrentPage, l_naTarget => l_naTarget.OnNavigatedTo(l_npParameters));
        }
        #endregion
    }
}
