using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// ViewModel de la page à onglets d'édition d'une mesure de mise à la terre ; la mesure éditée
    /// est rendue à la page précédente
    /// </summary>
    public class EditGroundMeasurementPageViewModel : BaseInspectionTabPageViewModel
    {
        #region Properties

        /// <summary>
        /// Obtient la commande pour éditer les photos et les remarques
        /// </summary>
        public ICommand EditPicturesAndRemarksCommand { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        /// <param name="p_dsData">Données de l'application</param>
        public EditGroundMeasurementPageViewModel(INavigationService navigationService, IDataService p_dsData)
            : base(navigationService, p_dsData)
        {
            // Définition des commandes
            EditPicturesAndRemarksCommand = new DelegateCommand
            (
                async () =>
                {
                    // Ouvre les photos et remarques de l'inspection
                    var l_npParameters = new NavigationParameters
                    {
                        { "EditedGroundMeasurement", EditedBaseInspection }
                    };
                    await NavigationService.NavigateAsync("PicturesAndRemarksPage", l_npParameters);
                }
            );
        }
        #endregion

        #region Navigation events

        /// <summary>
        /// Rend l'inspection éditée à la page atteinte
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // La page principale attend l'inspection éditée pour mettre à jour son pion
            if (parameters.ContainsKey("EditedGroundMeasurement") == false)
            {
                parameters.Add("EditedGroundMeasurement", EditedBaseInspection);
            }
        }
        #endregion
    }
}
