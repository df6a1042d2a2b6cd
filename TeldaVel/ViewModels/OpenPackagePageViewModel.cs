/*
 * Shows the locally stored packages as a list and hands the one the user picks back to the
 * previous page. Each time the page is shown, OnNavigatedTo clears the selection and refills
 * PackageDescriptions from the cloud data exchange service. Setting SelectedPackageDescription to
 * a package then navigates back, passing that package under the "SetEditedPackage" parameter.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Prism.Navigation;

using TeldaVel.Models;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{

	public class OpenPackagePageViewModel : BaseViewModel
	{

		//============================================================
		// PROPERTIES -- BACKING FIELDS
		//============================================================

		ICloudDataExchange m_cdeDataExchange;

		PackageDescription m_pdSelected;

		//============================================================
		// CONSTRUCTOR
		//============================================================

		public OpenPackagePageViewModel(INavigationService navigationService, ICloudDataExchange p_cdeDataExchange) : base(navigationService)
		{
			// Services
			m_cdeDataExchange = p_cdeDataExchange;

		} // End of Constructor

		//============================================================
		// PROPERTIES -- PUBLIC -- TABLE SELECTION
		//============================================================

		public PackageDescription SelectedPackageDescription
		{
			get { return m_pdSelected; }
			set
			{
				// Navigation happens only when the value really changes and is not null, so
				// clearing the selection to null never leaves the page.
				if (SetProperty(ref m_pdSelected, value) && SelectedPackageDescription != null)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						NavigationParameters l_npParameters = new NavigationParameters();
						l_npParameters.Add("SetEditedPackage", SelectedPackageDescription);
						await NavigationService.GoBackAsync(l_npParameters);
					});
				}
			}
		}

		public ObservableCollection<PackageDescription> PackageDescriptions { get; private set; } = new ObservableCollection<PackageDescription>();

		//============================================================
		// METHODS
		//============================================================

		public override void OnNavigatedTo(INavigationParameters p_npParameters)
		{
			base.OnNavigatedTo(p_npParameters);

			Device.BeginInvokeOnMainThread(() =>
			{
				// The selection is cleared before reloading so that picking the same package as on
				// an earlier visit counts as a change. SetProperty ignores an equal value, so
				// without this the page would not navigate back.
				SelectedPackageDescription = null;

				PackageDescriptions.Clear();
				m_cdeDataExchange.GetLocalPackagesList().ForEach(X => PackageDescriptions.Add(X));
			});
		}

	} // End of Class

} // End of Namespace
