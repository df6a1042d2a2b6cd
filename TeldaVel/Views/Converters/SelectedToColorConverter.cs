using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeldaVel.Views.Converters
{
	/// <summary>
	/// Convert a bool value to a Color value ( Used to color the list item) 
	/// </summary>
	public class SelectedToColorConverter : IValueConverter
	{

		/// <param name="p_objValue">item IsSelected property</param>
		/// <param name="p_objInvert">The parameter is used to invert the result. For example in case the background color of the list item is Accent color and the text of the item is black color</param>
		public object Convert(object p_objValue, Type p_tTargetType, object p_objInvert, CultureInfo p_ciCulture)
		{
			bool? l_bValue = p_objValue as bool?;

			// System.Convert.ToBoolean treats a null parameter as false; a string must read "True"
			// or "False" or it throws.
			if(System.Convert.ToBoolean(p_objInvert))
			{
				// Null stays null, so an unknown value stays transparent even when inverted.
				l_bValue = l_bValue == null ? l_bValue : !l_bValue;
			}
			
			// True gives Accent, anything else Transparent; with inversion a false item gets the
			// highlight.
			if(l_bValue == true)
			{
				return Color.Accent;
			}
			return Color.Transparent;
			
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only; a two-way binding would throw here.
			throw new NotSupportedException();
		}
	}
}
