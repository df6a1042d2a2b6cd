// Stand-in for Prism.Ioc's IContainerRegistry / IContainerProvider and the RegisterForNavigation
// extensions (Prism.Core / Prism.Forms, not served).
using System;
using Prism.Mvvm;

namespace Prism.Ioc
{
    /// <summary>
    /// Registrations made in PrismApplication.RegisterTypes.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        /// <summary>
        /// Registers the type to create (with its parameterless constructor) for the name.
        /// </summary>
        IContainerRegistry Register(Type p_tFrom, Type p_tTo, string p_strName);
    }

    /// <summary>
    /// Resolution of the registered (or concrete) types.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type p_tType);
    }

    public static class IContainerRegistryExtensions
    {
        /// <summary>
        /// Registers the page under its class name (or the name given) for navigation.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry p_crRegistry, string p_strName = null) where TView : Xamarin.Forms.Page
        {
            p_crRegistry.Register(typeof(object), typeof(TView), p_strName ?? typeof(TView).Name);
        }

        /// <summary>
        /// Registers the page for navigation with the view model its AutowireViewModel creates.
        /// </summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry p_crRegistry, string p_strName = null) where TView : Xamarin.Forms.Page
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            p_crRegistry.RegisterForNavigation<TView>(p_strName);
        }
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider p_cpProvider) => (T)p_cpProvider.Resolve(typeof(T));
    }
}
