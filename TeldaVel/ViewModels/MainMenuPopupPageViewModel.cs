/*
 * Holds the popup main menu: six menu entries, each tied to a command that closes the popup by
 * going back with a "SelectedMainMenu" parameter naming the choice. The page underneath the popup
 * receives that value and decides where to go. Selecting an item through SelectedMenuItem runs its
 * command, unless the selection is null or the item is disabled. MenuItem is the bindable entry
 * type, holding an ID, image name, text, command and enabled flag.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Commands;

namespace TeldaVel.ViewModels
{
	public class MainMenuPopupPageViewModel : BaseViewModel
	{
        #region Attributes
        /// <summary>
        /// Never cleared after a command runs, so selecting the same item instance again does not
        /// change the value and does not run the command a second time.
        /// </summary>
        private MenuItem m_miSelectedMenuItem;
        #endregion

        #region Properties

        /// <summary>
        /// A new list with new MenuItem and command instances is built on every read, so two reads
        /// never return the same objects. Every entry is created enabled, and each MenuID equals
        /// the value its command sends back.
        /// </summary>
        public List<MenuItem> MenuItems 
        { 
            get
            {
                return new List<MenuItem>() 
                {
                    new MenuItem("Settings", "Settings", Properties.Resources.SettingsMenu, new DelegateCommand(ShowSettingsPageAsync), true),
                    new MenuItem("LoadPackages", "Download", Properties.Resources.LoadPackagesMenu, new DelegateCommand(ShowLoadPackagesPageAsync), true),
                    new MenuItem("OpenPackage", "OpenPackage", Properties.Resources.OpenPackageMenu, new DelegateCommand(ShowOpenPackagePageAsync), true),
                    new MenuItem("SendData", "SendData", Properties.Resources.SendDataMenu, new DelegateCommand(ShowSendDataPageAsync), true),
                    new MenuItem("DeletePackages", "DeletePackage", Properties.Resources.DeletePackagesMenu, new DelegateCommand(ShowDeletePackagesPageAsync), true),
                    new MenuItem("Support", "Support", Properties.Resources.SupportMenu, new DelegateCommand(ShowSupportPageAsync), true),
                };
            } 
        }

        /// <summary>
        /// Selection doubles as the click action: setting an item runs its command instead of only
        /// storing it.
        /// </summary>
        public MenuItem SelectedMenuItem
        { 
            get => m_miSelectedMenuItem;
            set
            {
                // SetProperty returns true only when the new value differs from the stored one, so
                // the checks and the command below run once per actual change.
                if (SetProperty(ref m_miSelectedMenuItem, value))
                {
                    //react to idem selection
                    if (SelectedMenuItem == null)
                        return;

                    //check if item is active
                    if (SelectedMenuItem.IsEnabled == false)
                        return;

                    // The commands wrap async void methods, so Execute returns before the
                    // navigation has finished.
                    SelectedMenuItem.Command.Execute();
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// No setup beyond the base class; the menu entries are created on demand by MenuItems.
        /// </summary>
        public MainMenuPopupPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
        #endregion

        #region Commands

        /// <summary>
        /// Navigate to settings page
        /// </summary>
        private async void ShowSettingsPageAsync()
        {
            // The tuple is passed as a key/value navigation parameter to the page that the popup
            // returns to.
            await NavigationService.GoBackAsync(("SelectedMainMenu", "Settings"));
        }

        /// <summary>
        /// Navigate ot load packages page
        /// </summary>
        private async void ShowLoadPackagesPageAsync()
        {
            // Sends "LoadPackages"; the receiving page maps this value to the package download
            // page.
            await NavigationService.GoBackAsync(("SelectedMainMenu", "LoadPackages"));
        }

        /// <summary>
        /// Navigate ot open package page
        /// </summary>
        private async void ShowOpenPackagePageAsync()
        {
            // Sends "OpenPackage" as the selected menu value.
            await NavigationService.GoBackAsync(("SelectedMainMenu", "OpenPackage"));
        }
        
        /// <summary>
        /// Navigate to send data page
        /// </summary>
        private async void ShowSendDataPageAsync()
        {
            // Sends "SendData" as the selected menu value.
            await NavigationService.GoBackAsync(("SelectedMainMenu", "SendData"));
        }

        /// <summary>
        /// Navigate to delete packages page
        /// </summary>
        private async void ShowDeletePackagesPageAsync()
        {
            // Sends "DeletePackages" as the selected menu value.
            await NavigationService.GoBackAsync(("SelectedMainMenu", "DeletePackages"));
        }

        /// <summary>
        /// Navigate to support page
        /// </summary>
        private async void ShowSupportPageAsync()
        {
            // Sends "Support" as the selected menu value.
            await NavigationService.GoBackAsync(("SelectedMainMenu", "Support"));
        }
        #endregion
    }

    /// <summary>
    /// A bindable menu entry: changes to its image, text and enabled flag raise property-changed
    /// notifications for the UI.
    /// </summary>
    public class MenuItem : BindableBase
    { 
        #region Attributes

        private string m_strImageName;
        private string m_strText;
        /// <summary>
        /// Starts true, so the constructor's assignment raises notifications only when the item is
        /// created disabled.
        /// </summary>
        private bool m_bIsEnabled = true;
        #endregion

        #region Properties

        /// <summary>
        /// Menu Identifier
        /// </summary>
        public string MenuID { get; private set; }

        /// <summary>
        /// Image to show
        /// </summary>
        public string ImageName
        { 
            get => m_strImageName;
            set
            {
                SetProperty(ref m_strImageName, value);
            }
        }

        /// <summary>
        /// Text to show
        /// </summary>
        public string Text
        { 
            get => m_strText;
            set
            {
                SetProperty(ref m_strText, value);
            }
        }

        /// <summary>
        /// Command to execute
        /// </summary>
        public DelegateCommand Command { get; private set;  }

        /// <summary>
        /// Indicates if menu item is enabled
        /// </summary>
        public Boolean IsEnabled
        {
            get => m_bIsEnabled;
            set
            { 
                // A change in the enabled state also reports Text as changed, so any binding on
                // Text is re-read when enablement flips.
                if (SetProperty(ref m_bIsEnabled, value))
                {
                    RaisePropertyChanged(nameof(Text));
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="p_strMenuID">Menu Identifier</param>
        /// <param name="p_strImageName">Name of the image</param>
        /// <param name="p_strText">Text to show</param>
        /// <param name="p_dcCommand">Command to execute</param>
        /// <param name="p_bIsEnabled">Indicates if menu is enabled</param>
        public MenuItem(string p_strMenuID, string p_strImageName, string p_strText, DelegateCommand p_dcCommand, Boolean p_bIsEnabled = true)
        { 
            // MenuID and Command have private setters and raise no notifications, so they are
            // fixed once the item is built.
            MenuID = p_strMenuID;
            ImageName = p_strImageName;
            Text = p_strText;
            Command = p_dcCommand;
            // Assigned last; passing false raises both IsEnabled and Text notifications, while
            // passing true raises none because the field is already true.
            IsEnabled = p_bIsEnabled;
        }
        #endregion
    }
}
