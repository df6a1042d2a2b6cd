// Stand-in for Prism.Ioc's IContainerRegistry and the RegisterForNavigation extensions
// (Prism.Core / Prism.Forms, not served).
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

    public static class IContainerRegistryExtensions
    {
        /// <summary>
        /// Registers the page under its class name for navigation.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry p_crRegistry) where TView : Xamarin.Forms.Page
        {
            p_crRegistry.Register(typeof(object), typeof(TView), typeof(TView).Name);
        }

        /// <summary>
        /// Registers the page for navigation with the view model its AutowireViewModel creates.
        /// </summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry p_crRegistry) where TView : Xamarin.Forms.Page
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            p_crRegistry.RegisterForNavigation<TView>();
        }
    }
}
