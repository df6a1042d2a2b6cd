// Stand-in for Prism.Unity.PrismApplication and UnityContainerExtension (Prism.Unity.Forms, not
// served): the application base with its Unity container.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Injection;
using Xamarin.Forms;

namespace Prism.Unity
{
    /// <summary>
    /// Application whose constructor registers the types, then calls OnInitialized (as Prism does:
    /// the subclass loads its XAML resources in OnInitialized, before navigating).
    /// </summary>
    public abstract class PrismApplication : Application
    {
        #region Attributes
        /// <summary>Container of the running application (used by ViewModelLocator).</summary>
        internal static IUnityContainer s_ucContainer;
        #endregion

        #region Properties
        /// <summary>
        /// Application-level navigation (navigates from the main page).
        /// </summary>
        protected INavigationService NavigationService { get; }
        #endregion

        #region Constructors
        protected PrismApplication()
        {
            UnityContainerExtension l_uceContainer = new UnityContainerExtension();
            s_ucContainer = l_uceContainer.Instance;
            l_uceContainer.RegisterSingleton<IPageDialogService, PageDialogService>();
            RegisterTypes(l_uceContainer);
            NavigationService = new PageNavigationService(s_ucContainer);
            OnInitialized();
        }
        #endregion

        #region Methods
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
        #endregion
    }

    /// <summary>
    /// Prism's registry over a Unity container (which also builds unregistered concrete classes).
    /// </summary>
    internal class UnityContainerExtension : IContainerRegistry
    {
        #region Properties
        public IUnityContainer Instance { get; } = new UnityContainer();
        #endregion

        #region Methods
        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry Register(Type p_tFrom, Type p_tTo, string p_strName)
        {
            Instance.RegisterType(p_tFrom, p_tTo, p_strName, new InjectionConstructor());
            return this;
        }
        #endregion
    }
}
