/*
 * Shows the packages available in the cloud and downloads the ones the user checks, then returns
 * to the previous page. Each time the page is shown, OnNavigatedTo connects in the background,
 * fetches the list, disconnects, and rebuilds PackageDescriptions on the main thread, subscribing
 * to each item's check changes. Those check changes and IsBusy changes re-evaluate whether
 * DownloadPackagesCommand can run. DownloadPackagesAsync downloads the checked packages one by
 * one, closing the open package first if it is among them and reopening it afterwards.
 * m_bCurrentPackageUpdated records that replacement and is later reported through the navigation
 * parameters by OnNavigatedFrom.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Xamarin.Forms;

namespace TeldaVel.ViewModels
{
    public class LoadPackagesPageViewModel : BaseCloudDataExchangeViewModel
	{
        #region Attributes

        /// <summary>
        /// Data service that holds the currently open package; it is used to close that package and
        /// reopen it around its own download.
        /// </summary>
        private TeldaVel.Services.IDataService m_dsData;
        /// <summary>
        /// Set when a download replaced the open package. Reset on every visit by OnNavigatedTo,
        /// and read by the reactivation step and by OnNavigatedFrom.
        /// </summary>
        private bool m_bCurrentPackageUpdated = false;
        #endregion

        #region Properties

        public ICommand DownloadPackagesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled only on the main thread by OnNavigatedTo; the command's CanExecute scans it for
        /// checked items.
        /// </summary>
        public ObservableCollection<PackageDescriptionAndCheck> PackageDescriptions
        { 
            get;
            private set; 
        } = new ObservableCollection<PackageDescriptionAndCheck>();
        #endregion

        #region Constructors

        /// <summary>
        /// The progress handler is attached once, here, so every transfer progress report from
        /// CloudDataExchange moves this page's ActivityProgress.
        /// </summary>
        public LoadPackagesPageViewModel(INavigationService navigationService,  
        TeldaVel.Services.ICloudDataExchange p_cdeDataExchange, TeldaVel.Services.IDataService p_dsData)
        : base( navigationService, p_cdeDataExchange )
        {            
            m_dsData = p_dsData;

            //Define commands
            DefineCommands();

            //Add an event handler to the cloud data exchange to change the activity progress
            CloudDataExchange.TransferProgressChanged += CloudDataExchange_TransferProgressChanged;
        }
        #endregion

        #region Events

        /// <summary>
        /// CanExecute depends on IsBusy, so the command is re-evaluated on every busy change;
        /// without this the download button would keep its old enabled state during and after work.
        /// </summary>
        protected override void IsBusyChanged()
        {
            base.IsBusyChanged();
            (DownloadPackagesCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }
        #endregion

        #region Commands

        /// <summary>
        /// Define commands. Each command must be initialized here, with the related method.
        /// </summary>
        private void DefineCommands()
        { 
            // CanExecute is only re-read when RaiseCanExecuteChanged is called, from IsBusyChanged
            // and from PackageDescription_CheckedChanged. With nothing checked, FirstOrDefault
            // returns null and the button stays disabled.
            DownloadPackagesCommand = new DelegateCommand(
                async () => await DownloadPackagesAsync(),
                () => IsBusy == false && PackageDescriptions.FirstOrDefault(X => X.IsChecked) != null); //check busy and at least one package assigned
        }
        #endregion

        #region Methods

        /// <summary>
        /// An exception from connecting or downloading is shown in the footer; the page is then
        /// freed and a closed package reopened as after a download.
        /// </summary>
        private async Task DownloadPackagesAsync()
        {
            //Info
            IsBusy = true; HasError = false;

            //Deactivate current Package if it is updated
            TeldaVel.Models.PackageDescription l_pdDatabasePackageDescription = m_dsData.CurrentPackage?.Description;

            // The open package's description is captured before the loop because the loop can set
            // the current package to null; the saved value is what gets reopened afterwards.
            try
            {
                //Connect
                await CloudConnectAsync();

                //Update activity progress
                IsProgressVisible = true;
                ActivityIcon = "Download";

                //Download packages
                List<PackageDescriptionAndCheck> l_arpdcPackages = PackageDescriptions.Where(X => X.IsChecked).ToList();
                // A one-based counter for the progress text: with three checked packages, the
                // second pass formats the resource with 2 and 3.
                Int32 l_nIndex = 0;

                foreach (PackageDescriptionAndCheck l_pdcCurrent in l_arpdcPackages)
                {
                    //Update Progress
                    l_nIndex++;
                    ActivityDescription = String.Format(TeldaVel.Properties.Resources.DownloadingPackageProgress, l_nIndex, l_arpdcPackages.Count);

                    //Deactivate current package if it is updated                
                    if (l_pdcCurrent.Package.ID == l_pdDatabasePackageDescription?.ID)
                    {
                        // The open package is closed before its own data is downloaded, but only
                        // when the IDs match; other packages are downloaded without touching it.
                        await m_dsData.SetCurrentPackageAsync(null);
                        // Set before the download call, so the package is still reopened even if
                        // this download or a later one throws.
                        m_bCurrentPackageUpdated = true;
                    }

                    //Download and save the package
                    await CloudDataExchange.DownloadPackageAsync(l_pdcCurrent.Package.ID);
                }
            }
            catch (Exception p_exError)
            {
                // The first failure ends the loop, so any checked packages after the failing one
                // are not attempted.
                SetError(p_exError);
            }

            //Disconnect
            await CloudDisconnectAsync();

            //Reactivate updated package
            if (m_bCurrentPackageUpdated == true)
            {
                //Update Progress
                ActivityIcon = "OpenPackage";
                // Reopening uses the description captured before the loop, not anything returned
                // by the download.
                ActivityDescription = TeldaVel.Properties.Resources.LoadingPackage;

                await m_dsData.SetCurrentPackageAsync(l_pdDatabasePackageDescription);
            }
                        
            //Finish
            IsBusy = false;
            IsProgressVisible = false;
            // Both the OK status and the return to the previous page depend on HasError being
            // false, so after a failure the page stays open with its error showing.
            if (HasError == false) SetStatusOK();

            //Retrun to previous page
            if (HasError == false)
                await NavigationService.GoBackAsync();
        }
        #endregion

        #region Navigation events

        /// <summary>
        /// The work runs on a pool thread, so list updates are marshalled back to the main thread
        /// below.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters p_npParameters)
        {
            base.OnNavigatedTo(p_npParameters);

            //Launch connection to cloud in background to not block navigation
            Task.Run(async () => 
            {
                // Cleared on every visit so an earlier download does not report PackagesUpdated
                // again.
                m_bCurrentPackageUpdated = false;
                IsBusy = true;
                // Starts empty so that a failed list load still clears the previously shown
                // packages.
                List<TeldaVel.Models.PackageDescription> l_arpdPackages = new List<Models.PackageDescription>();
                try
                {
                    //Connect
                    await CloudConnectAsync();

                    //Update activity progress
                    ActivityIcon = "Download";
                    ActivityDescription = TeldaVel.Properties.Resources.DownloadingPackagesList;

                    //Load package descriptions
                    l_arpdPackages = await CloudDataExchange.LoadPackagesListAsync();
                }
                catch (Exception p_exError)
                {
                    // The disconnect in finally runs even after this error, and any exception it
                    // throws is discarded so the list update below still happens.
                    SetError(p_exError);
                }
                finally
                {
                    //Disconnect
                    try {  await CloudDisconnectAsync(); } catch { }
                }
            
                //Update info
                if (HasError == false) SetStatusOK();

                //Add packages on main thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Old items are unsubscribed before they are dropped, so discarded items no
                    // longer raise CanExecuteChanged on this page.
                    foreach (PackageDescriptionAndCheck l_pdcCurrent in PackageDescriptions)
                        l_pdcCurrent.CheckedChanged -= PackageDescription_CheckedChanged;

                    PackageDescriptions.Clear();
                    foreach (TeldaVel.Models.PackageDescription l_pdCurrent in l_arpdPackages)
                    {
                        PackageDescriptionAndCheck l_pdcPackage = new PackageDescriptionAndCheck() { Package = l_pdCurrent };
                        // Checking or unchecking any item re-evaluates the download command.
                        l_pdcPackage.CheckedChanged += PackageDescription_CheckedChanged;
                        PackageDescriptions.Add(l_pdcPackage);
                    }
                    //Info
                    IsBusy = false;
                });
            });
        }

        /// <summary>
        /// The key "PackagesUpdated" is added with a null value only when the open package was
        /// replaced, so the receiving page can test for the key's presence.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters p_npParameters)
        {
            if (m_bCurrentPackageUpdated == true)
                p_npParameters.Add("PackagesUpdated", null);

            base.OnNavigatedFrom(p_npParameters);
        }
        #endregion

        #region Event managers

        private void CloudDataExchange_TransferProgressChanged(object p_objSender, Tuple<String, Double?> p_tArgs)
        {
            // Only Item2 is used; a null progress becomes 0, and for example 0.5 is passed through
            // unchanged.
            this.ActivityProgress = p_tArgs.Item2.HasValue ? p_tArgs.Item2.Value : 0;
        }

        /// <summary>
        /// The sender and the new checked value are ignored; the command rescans all items itself.
        /// </summary>
        private void PackageDescription_CheckedChanged(object p_objSender, bool p_bChecked)
        {
            (DownloadPackagesCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
