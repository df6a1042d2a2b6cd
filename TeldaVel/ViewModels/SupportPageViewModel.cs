/*
 * Lets the user send a local package to support, restore a package from support, and open the
 * software update page when a newer version exists. OnNavigatedTo lists the local packages and
 * fetches the remote software version. The selection and the remote version feed the CanExecute
 * checks of the send and update commands. Send and restore both connect to the cloud, run the
 * transfer, disconnect and clear IsBusy. They suspend the data service's connection around the
 * transfer: for a send only when the package is the current package, and for a restore always.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using TeldaVel.Models;
using TeldaVel.Properties;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
	public class SupportPageViewModel : BaseCloudDataExchangeViewModel
	{

		//============================================================
		// PROPERTIES -- BACKING FIELDS
		//============================================================

		IDataService m_dsData;
		IPageDialogService m_pdsPageDialog;

		Version m_vRemote;
		PackageDescription m_pdSelected;

		//============================================================
		// CONSTRUCTOR
		//============================================================

		public SupportPageViewModel(INavigationService navigationService, IDataService p_dsData, ICloudDataExchange p_cdeDataExchange, IPageDialogService p_pdsPageDialog) : base(navigationService, p_cdeDataExchange)
		{
			m_dsData = p_dsData;
			m_pdsPageDialog = p_pdsPageDialog;

			CloudDataExchange.TransferProgressChanged += new System.EventHandler<Tuple<string, double?>>(CloudDataExchange_TransferProgressChanged);

			DefineCommands();
		}

		/// <summary>
		/// All three commands require IsBusy to be false, so each one is re-evaluated when the busy
		/// state changes.
		/// </summary>
		protected override void IsBusyChanged()
		{
			base.IsBusyChanged();
			(SendSelectedPackageCommand as DelegateCommand).RaiseCanExecuteChanged();
			(RestorePackageCommand as DelegateCommand).RaiseCanExecuteChanged();
			(BrowseUpdatePageCommand as DelegateCommand).RaiseCanExecuteChanged();
		}

		//============================================================
		// PROPERTIES -- PUBLIC -- COMMANDS
		//============================================================

		public ICommand SendSelectedPackageCommand { get; private set; }
		public ICommand RestorePackageCommand { get; private set; }

		//============================================================
		// PROPERTIES -- PUBLIC -- TABLE SELECTION
		//============================================================

		public PackageDescription SelectedPackageDescription
		{
			get { return m_pdSelected; }
			set
			{
				// An unchanged value returns early. A change re-evaluates the send command, which
				// needs a selected package.
				if (!SetProperty(ref m_pdSelected, value))
					return;

				(SendSelectedPackageCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		public ObservableCollection<PackageDescription> PackageDescriptions { get; private set; } = new ObservableCollection<PackageDescription>();

		//============================================================
		// PROPERTIES -- PUBLIC -- VERSIONS
		//============================================================

		public Version LocalVersion { get { return GetType().Assembly.GetName().Version; } }

		public Version RemoteVersion
		{
			get { return m_vRemote; }
			private set
			{
				if (!SetProperty(ref m_vRemote, value))
					return;

				(BrowseUpdatePageCommand as DelegateCommand).RaiseCanExecuteChanged();
			}
		}

		public ICommand BrowseUpdatePageCommand { get; private set; }

		//============================================================
		// METHODS -- PRIVATE
		//============================================================

		void DefineCommands()
		{
			SendSelectedPackageCommand = new DelegateCommand(async () => { await SendSelectedPackageAsync(); }, () => { return !IsBusy && SelectedPackageDescription != null; });
			RestorePackageCommand = new DelegateCommand(async () => { await RestorePackageAsync(); }, () => { return !IsBusy; });
			BrowseUpdatePageCommand = new DelegateCommand(async () => { await BrowseUpdateSoftwarePageAsync(); }, () => { return !IsBusy && RemoteVersion != null && LocalVersion < RemoteVersion; });
		}

		async System.Threading.Tasks.Task SendSelectedPackageAsync()
		{
			IsBusy = true;

			// The selected package is matched by ID against the data service's current package. On
			// a match, the data service connection is suspended for the upload and resumed after
			// disconnect, even when the upload failed.
			bool l_bIsSendingCurrentPackage = (SelectedPackageDescription.ID == m_dsData.CurrentPackage?.Description.ID);

			if (l_bIsSendingCurrentPackage)
				await m_dsData.SuspendConnectionAsync();

			ActivityIcon = "SendData";

			try
			{
				await CloudConnectAsync();
				await CloudDataExchange.SendPackageToSupportAsync(SelectedPackageDescription.PackageFolderPath);
			}
			catch (Exception e)
			{
				SetError(e);
			}

			await CloudDisconnectAsync();

			if (l_bIsSendingCurrentPackage)
				m_dsData.ResumeConnection();

			// Clearing the selection also disables the send command until another package is
			// picked.
			SelectedPackageDescription = null;

			if (!HasError) SetStatusOK();

			IsBusy = false;
		}

		async System.Threading.Tasks.Task RestorePackageAsync()
		{
			IsBusy = true;

			// If the user declines the confirmation, the method leaves without touching the
			// connection or the cloud.
			if (!await m_pdsPageDialog.DisplayAlertAsync(Resources.Confirmation, Resources.ConfirmSupportPackageRestore, Resources.Yes, Resources.No))
			{
				IsBusy = false;
				return;
			}

			// Unlike sending, a restore always suspends the data service connection. It resumes
			// the connection after disconnecting, whether or not the restore failed.
			await m_dsData.SuspendConnectionAsync();

			ActivityIcon = "Download";

			try
			{
				await CloudConnectAsync();
				await CloudDataExchange.RestorePackageFromSupportAsync();
			}
			catch (Exception e)
			{
				SetError(e);
			}

			await CloudDisconnectAsync();

			m_dsData.ResumeConnection();

			if (!HasError) SetStatusOK();

			IsBusy = false;
		}

		async System.Threading.Tasks.Task BrowseUpdateSoftwarePageAsync()
		{
			await Browser.OpenAsync(CloudDataExchange.SoftwareUpdateURI, BrowserLaunchMode.SystemPreferred);
		}

		//============================================================
		// METHODS -- PUBLIC -- OVERRIDE OnNavigatedTo
		//============================================================

		public override void OnNavigatedTo(INavigationParameters p_npParameters)
		{
			base.OnNavigatedTo(p_npParameters);

			// This runs on the main thread because it fills the bound collection. IsBusy covers
			// the remote fetch, so the commands stay disabled meanwhile.
			Device.BeginInvokeOnMainThread(async () =>
			{
				IsBusy = true;

				System.Collections.Generic.List<PackageDescription> l_arpdPackages = CloudDataExchange.GetLocalPackagesList();

				// Without the remote version (no network), the error is shown in the footer and the
				// local list still is.
				try
				{
					RemoteVersion = await CloudDataExchange.GetRemoteSoftwareVersionAsync();
				}
				catch (Exception e)
				{
					SetError(e);
				}

				PackageDescriptions.Clear();
				l_arpdPackages.ForEach(X => PackageDescriptions.Add(X));

				IsBusy = false;
			});
		}

		//============================================================
		// METHODS -- PRIVATE -- EVENTS HANDLERS
		//============================================================

		private void CloudDataExchange_TransferProgressChanged(object p_objSender, Tuple<string, double?> p_tArgs)
		{
			ActivityDescription = p_tArgs.Item1;
			// The progress bar shows only for a positive progress: ("x", 0.5) shows it at 0.5 and
			// ("x", 0.0) hides it. A null progress also hides it and leaves ActivityProgress at
			// its last value.
			IsProgressVisible = p_tArgs.Item2 == null ? false : p_tArgs.Item2.Value > 0;
			if (p_tArgs.Item2 != null)
				ActivityProgress = p_tArgs.Item2.Value;
		}

	} // End of Class

} // End of Namespace
