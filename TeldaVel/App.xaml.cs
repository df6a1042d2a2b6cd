using Prism.Ioc;
using Prism.Unity;
using TeldaVel.Services;
using TeldaVel.ViewModels;
using TeldaVel.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace TeldaVel
{
    /// <summary>
    /// Application TeldaVel : services et pages de navigation
    /// </summary>
    public partial class App : PrismApplication
    {
        #region Properties

        /// <summary>
        /// Obtient le nom et la version de l'application (titre des pages principale et des paramètres)
        /// </summary>
        public static string Description
        {
            get
            {
                return string.Format("TeldaVel {0}", typeof(App).Assembly.GetName().Version.ToString(3));
            }
        }
        #endregion

        #region PrismApplication

        /// <summary>
        /// Chargement des ressources puis affichage de la page principale
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            await NavigationService.NavigateAsync("NavigationPage/" + PageNames.MainPage);
        }

        /// <summary>
        /// Enregistrement des services et des pages de navigation
        /// </summary>
        /// <param name="containerRegistry">Registre du conteneur</param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            #region Services
            // Une seule instance par service pour toute l'application
            containerRegistry.RegisterSingleton<IApplicationSettings, EssentialsApplicationSettings>();
            containerRegistry.RegisterSingleton<IDataService, SQLiteDataService>();
            containerRegistry.RegisterSingleton<ICloudDataExchange, SFTPDataExchange>();
            containerRegistry.RegisterSingleton<IPicturesManager, PicturesManager>();
            #endregion

            #region Pages
            // Les noms de navigation sont les noms des classes (PageNames et MainMenuNames + "Page")
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<MainMenuPopupPage, MainMenuPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<LoadPackagesPage, LoadPackagesPageViewModel>();
            containerRegistry.RegisterForNavigation<OpenPackagePage, OpenPackagePageViewModel>();
            containerRegistry.RegisterForNavigation<SendDataPage, SendDataPageViewModel>();
            containerRegistry.RegisterForNavigation<DeletePackagesPage, DeletePackagesPageViewModel>();
            containerRegistry.RegisterForNavigation<SupportPage, SupportPageViewModel>();
            containerRegistry.RegisterForNavigation<EditGroundMeasurementPage, EditGroundMeasurementPageViewModel>();
            containerRegistry.RegisterForNavigation<PicturesAndRemarksPage, PicturesAndRemarksPageViewModel>();
            containerRegistry.RegisterForNavigation<BarcodeScannerPage, BarcodeScannerPageViewModel>();
            #endregion
        }
        #endregion
    }
}
