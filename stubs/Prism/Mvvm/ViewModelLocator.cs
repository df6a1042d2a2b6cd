// Stand-in for Prism.Mvvm.ViewModelLocator / ViewModelLocationProvider (Prism.Forms, not served).
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Prism.Unity;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// AutowireViewModel="True" gives the page its view model, created by the container with the
    /// view model's own navigation service as the constructor parameter "navigationService".
    /// </summary>
    public static class ViewModelLocator
    {
        #region Attributes
        /// <summary>View models registered with RegisterForNavigation&lt;TView, TViewModel&gt;.</summary>
        private static readonly Dictionary<Type, Type> s_dicViewModels = new Dictionary<Type, Type>();
        #endregion

        #region Bindable properties
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject p_boView) => (bool?)p_boView.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject p_boView, bool? p_bValue) => p_boView.SetValue(AutowireViewModelProperty, p_bValue);
        #endregion

        #region Methods
        internal static void Register(Type p_tView, Type p_tViewModel) => s_dicViewModels[p_tView] = p_tViewModel;

        /// <summary>
        /// View model type: the registered one, else X.Views.NamePage -> X.ViewModels.NamePageViewModel.
        /// </summary>
        private static Type FindViewModelType(Type p_tView)
        {
            if (s_dicViewModels.TryGetValue(p_tView, out Type l_tViewModel))
            {
                return l_tViewModel;
            }
            return p_tView.Assembly.GetType(p_tView.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
        }

        private static void OnAutowireViewModelChanged(BindableObject p_boView, object p_objOldValue, object p_objNewValue)
        {
            IUnityContainer l_ucContainer = PrismApplication.s_ucContainer;
            p_boView.BindingContext = l_ucContainer.Resolve(FindViewModelType(p_boView.GetType()), new ParameterOverride("navigationService", new PageNavigationService(l_ucContainer)));
        }
        #endregion
    }
}
