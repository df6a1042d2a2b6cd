/*
 * Xamarin.Forms converter that maps any non-null value to true and null to false, in one direction
 * only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeldaVel.Views.Converters
{
    public class NullIsFalseConverter : IValueConverter
    {
        public object Convert(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
        {
            return p_objValue != null;
        }
        public object ConvertBack(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
        {
            // True cannot be turned back into the original object.
            throw new NotSupportedException();
        }
    }
}
