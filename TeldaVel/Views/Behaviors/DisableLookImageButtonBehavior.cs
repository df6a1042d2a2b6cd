/*
 * Gives an ImageButton a dimmed look while it is disabled, through an attached bool property.
 * Setting the property to true subscribes to the button's property changes and applies the opacity
 * at once; setting it to false unsubscribes but leaves the current opacity as it is. Objects that
 * are not ImageButtons are ignored.
 */
using Xamarin.Forms;

namespace TeldaVel.Views.Behaviors
{
	public static class DisableLookImageButtonBehavior
	{
        #region Attached properties

        /// <summary>
        /// Defaults to false and is one-way; OnAttachBehaviorChanged runs whenever the attached
        /// value changes.
        /// </summary>
        public static readonly BindableProperty AttachBehaviorProperty = BindableProperty.CreateAttached("AttachBehavior", typeof(bool), typeof(DisableLookImageButtonBehavior), false, BindingMode.OneWay, null, OnAttachBehaviorChanged);
        #endregion

        #region Setters and getters

        public static bool GetAttachBehavior(BindableObject view)
        {
            return (bool)view.GetValue(DisableLookImageButtonBehavior.AttachBehaviorProperty);
        }

        public static void SetAttachBehavior(BindableObject view, bool value)
        {
            view.SetValue(DisableLookImageButtonBehavior.AttachBehaviorProperty, value);
        }
        #endregion

        #region Private methods

        private static void UpdateOpacity(ImageButton p_cmdButton)
        {
            if (p_cmdButton == null)
                return;
            // An enabled button is fully opaque (1.0); a disabled one is drawn at a quarter
            // opacity (0.25).
            p_cmdButton.Opacity = p_cmdButton.IsEnabled ? 1.0 : 0.25;
        }
        #endregion

        #region Event managers

        private static void OnAttachBehaviorChanged(BindableObject p_objBindable, object p_objOldValue, object p_objNewValue)
        {
            ImageButton l_cmdButton = p_objBindable as ImageButton;
            // Attaching the property to any other element type has no effect.
            if (l_cmdButton == null)
                return;
            //Attach an IsEnabled property changed event
            if ((bool)p_objNewValue == true)
            {
                l_cmdButton.PropertyChanged += Button_PropertyChanged;
                UpdateOpacity(l_cmdButton);
            }
            else
            { 
                // Removing the handler leaves whatever opacity was last applied.
                l_cmdButton.PropertyChanged -= Button_PropertyChanged;
            }
        }

        private static void Button_PropertyChanged(object p_objSender, System.ComponentModel.PropertyChangedEventArgs p_pceArgs)
        {
            // Every other property change is ignored; only the IsEnabled name triggers an opacity
            // update.
            if (p_pceArgs.PropertyName != "IsEnabled")
                return;

            UpdateOpacity(p_objSender as ImageButton);
        }
        #endregion
    }
}
