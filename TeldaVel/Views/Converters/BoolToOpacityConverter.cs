using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeldaVel.Views.Converters
{
	/// <summary>
	/// Convert a bool value to a Opacity value 
	/// </summary>
	public class BoolToOpacityConverter : IValueConverter
	{

		/// <summary>
		///  Conversion from bool to double 
		/// </summary>
		/// <param name="p_objValue"> true:  return 1.0 ,false: return value of parameter </param>
		public object Convert(object p_objValue, Type p_tTargetType, object p_objParameter, CultureInfo p_ciCulture)
		{
			bool? l_bValue = p_objValue as bool?;

			if(l_bValue.HasValue && l_bValue.Value)
			{
				return 1.0;
			}
			
			// Any non-true value (false, null or a non-bool) falls through here, so a missing or
			// unparsable parameter yields 0, fully transparent.
			double dParameter = 0;
			if(p_objParameter != null)
			{
				try
				{
					// A parameter string like "0.5" parses the same in every culture; a failed
					// parse keeps 0 instead of throwing into the binding.
					dParameter = System.Convert.ToDouble(p_objParameter,CultureInfo.InvariantCulture);
				}
				catch
				{
				}
			}
			return dParameter;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only; a two-way binding would throw here.
			throw new NotSupportedException();
		}
	}
}
