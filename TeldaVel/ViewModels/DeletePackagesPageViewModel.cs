using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using TeldaVel.Services;
using Xamarin.Forms;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// Liste les packages locaux et supprime ceux qui sont cochés ; la page précédente reçoit
    /// "PackagesDeleted" lorsqu'au moins un package a été supprimé
    /// </summary>
    public class DeletePackagesPageViewModel : BaseActivityViewModel
    {
        #region Attributes

        /// <summary>
        /// Interface vers le nuage (liste des packages locaux)
        /// </summary>
        private readonly ICloudDataExchange m_cdeDataExchange;

        /// <summary>
        /// Données de l'application
        /// </summary>
        private readonly IDataService m_dsData;

        /// <summary>
        /// Au moins un package a été supprimé
        /// </summary>
        private bool m_bPackagesDeleted;
        #endregion

        #region Properties

        /// <summary>
        /// Obtient la commande pour supprimer les packages cochés
        /// </summary>
        public ICommand DeletePackagesCommand { get; private set; }

        /// <summary>
        /// Obtient la liste des packages locaux
        /// </summary>
        public ObservableCollection<PackageDescriptionAndCheck> PackageDescriptions { get; } = new ObservableCollection<PackageDescriptionAndCheck>();
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        /// <param name="p_cdeDataExchange">Interface vers le nuage</param>
        /// <param name="p_dsData">Données de l'application</param>
        public DeletePackagesPageViewModel(INavigationService navigationService, ICloudDataExchange p_cdeDataExchange, IDataService p_dsData)
            : base(navigationService)
        {
            // Récupère les interfaces
            m_cdeDataExchange = p_cdeDataExchange;
            m_dsData = p_dsData;

            // Définition des commandes : au moins un package coché et pas de traitement en cours
            DeletePackagesCommand = new DelegateCommand
            (
                async () => await DeletePackagesAsync(),
                () => IsBusy == false && PackageDescriptions.Any(X => X.IsChecked)
            );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gestion de l'état occupé changé
        /// </summary>
        protected override void IsBusyChanged()
        {
            base.IsBusyChanged();

            // Mise à jour de la commande
            ((DelegateCommand)DeletePackagesCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Supprime les packages cochés puis retourne à la page précédente
        /// </summary>
        private async Task DeletePackagesAsync()
        {
            // Occupé
            IsBusy = true;
            IsProgressVisible = true;
            ActivityIcon = "DeletePackage";

            // Suppression des packages cochés
            List<PackageDescriptionAndCheck> l_arpdcPackages = PackageDescriptions.Where(X => X.IsChecked).ToList();
            Int32 l_nIndex = 0;
            try
            {
                foreach (PackageDescriptionAndCheck l_pdcCurrent in l_arpdcPackages)
                {
                    // Mise à jour de la progression
                    ActivityDescription = String.Format(Properties.Resources.DeletingPackageProgress, l_nIndex + 1, l_arpdcPackages.Count);
                    ActivityProgress = (double)l_nIndex++ / l_arpdcPackages.Count;

                    // Suppression (le package ouvert est d'abord fermé)
                    await m_dsData.DeletePackage(l_pdcCurrent.Package);
                    m_bPackagesDeleted = true;
                }
            }
            catch (Exception p_exError)
            {
                SetError(p_exError);
            }

            // Fin du traitement
            IsBusy = false;
            IsProgressVisible = false;

            // Retour à la page précédente si tout est supprimé
            if (HasError == false)
            {
                SetStatusOK();
                await NavigationService.GoBackAsync();
            }
        }
        #endregion

        #region Navigation events

        /// <summary>
        /// Chargement de la liste des packages locaux
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            Device.BeginInvokeOnMainThread(() =>
            {
                // La liste est reconstruite à chaque arrivée
                foreach (PackageDescriptionAndCheck l_pdcCurrent in PackageDescriptions)
                {
                    l_pdcCurrent.CheckedChanged -= PackageDescription_CheckedChanged;
                }
                PackageDescriptions.Clear();

                foreach (Models.PackageDescription l_pdCurrent in m_cdeDataExchange.GetLocalPackagesList())
                {
                    PackageDescriptionAndCheck l_pdcPackage = new PackageDescriptionAndCheck() { Package = l_pdCurrent };
                    l_pdcPackage.CheckedChanged += PackageDescription_CheckedChanged;
                    PackageDescriptions.Add(l_pdcPackage);
                }

                // Mise à jour de la commande
                ((DelegateCommand)DeletePackagesCommand).RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Indique à la page atteinte que des packages ont été supprimés
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // La page principale ferme le package ouvert s'il a été supprimé
            if (m_bPackagesDeleted == true)
            {
                parameters.Add("PackagesDeleted", null);
            }

            base.OnNavigatedFrom(parameters);
        }
        #endregion

        #region Event managers

        /// <summary>
        /// Coche d'un package modifiée
        /// </summary>
        private void PackageDescription_CheckedChanged(object p_objSender, bool p_bChecked)
        {
            ((DelegateCommand)DeletePackagesCommand).RaiseCanExecuteChanged();
        }
        #endregion
    }
}
