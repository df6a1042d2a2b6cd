/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in its XAML.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Runtime.CompilerServices; using global::Xamarin.Forms; using global::Xamarin.Forms.Xaml; using TeldaVel.Models; using TeldaVel.ViewModels; using TeldaVel.Views.Controls;

namespace TeldaVel.Views
{
	public partial class GroundMeasurementDataPage : ContentPage
	{
		public GroundMeasurementDataPage()
		{
			// Builds the controls declared in XAML; without this call the page stays empty.
			this.InitializeComponent();
		}
	}
}
