/*
 * Xamarin.Forms converter that inverts a bool in both directions, so two-way bindings stay
 * negated.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeldaVel.Views.Converters
{
    public class NegateBoolConverter : IValueConverter
    {
        public object Convert(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
        {
            // Unboxing throws when the bound value is null or not a bool.
            return (bool)p_objValue == false;
        }

        public object ConvertBack(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
        {
            return (bool)p_objValue == false;
        }
    }
}
