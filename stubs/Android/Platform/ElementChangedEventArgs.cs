// Stands in for Xamarin.Forms.Platform.Android.ElementChangedEventArgs<T> and
// Xamarin.Forms.ExportRendererAttribute (Xamarin.Forms.Platform.Android).
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            this.OldElement = oldElement;
            this.NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }
}

namespace Xamarin.Forms
{
    /// <summary>
    /// Names the renderer the platform creates for an element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            this.Handler = handler;
            this.Target = target;
        }

        /// <summary>
        /// Stand-in only: the element type (Handler) and its renderer type (Target), as in the attribute, for the host.
        /// </summary>
        public Type Handler { get; }
        public Type Target { get; }
    }
}
