using System.Collections.Generic;
using System.Globalization;
using Prism.Navigation;
using TeldaVel.Models;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// ViewModel de l'onglet des données de la mesure de mise à la terre ; chaque modification est
    /// enregistrée dans le package
    /// </summary>
    public class GroundMeasurementDataPageViewModel : BaseInspectionDataPageViewModel
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit un boolean indiquant si la mesure est impossible
        /// </summary>
        public bool IsMeasurementImpossible
        {
            get
            {
                return EditedGroundMeasurement?.IsMeasurementPossible == false;
            }
            set
            {
                // Pas de mesure ou valeur identique ?
                if (EditedGroundMeasurement == null || IsMeasurementImpossible == value)
                {
                    return;
                }

                // Mise à jour de la mesure
                EditedGroundMeasurement.IsMeasurementPossible = !value;
                DataChanged();
            }
        }

        /// <summary>
        /// Obtient ou définit l'impédance de terre mesurée (Ze)
        /// </summary>
        public double? GroundImpedance
        {
            get
            {
                // Pas de valeur ?
                if (EditedGroundMeasurement?.ZeMeasurementValue == null)
                {
                    return null;
                }

                // La valeur passe par son texte : 12.3f donne 12.3 et non 12.3000001907349, ce qui
                // laisse intact le texte saisi
                return double.Parse(EditedGroundMeasurement.ZeMeasurementValue.Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            set
            {
                // Pas de mesure ou valeur identique ?
                if (EditedGroundMeasurement == null || GroundImpedance == value)
                {
                    return;
                }

                // Mise à jour de la mesure
                EditedGroundMeasurement.ZeMeasurementValue = (float?)value;
                DataChanged();
            }
        }

        /// <summary>
        /// Obtient les choix de conformité de l'impédance de contact (Zt) : non renseignée,
        /// cohérente, non cohérente
        /// </summary>
        public IReadOnlyList<string> ContactImpedanceConformities { get; } = new List<string>
        {
            Properties.Resources.ContactImpedanceUnknown,
            Properties.Resources.ContactImpedanceConsistent,
            Properties.Resources.ContactImpedanceInconsistent
        };

        /// <summary>
        /// Obtient ou définit l'index de la conformité de l'impédance de contact choisie
        /// (0 : nulle, 1 : cohérente, 2 : non cohérente)
        /// </summary>
        public int SelectedContactImpedanceIndex
        {
            get
            {
                // Cohérence de Zt
                switch (EditedGroundMeasurement?.IsZtConsistent)
                {
                    case true:
                        return 1;
                    case false:
                        return 2;
                    default:
                        return 0;
                }
            }
            set
            {
                // Pas de mesure, pas de sélection ou valeur identique ?
                if (EditedGroundMeasurement == null || value < 0 || SelectedContactImpedanceIndex == value)
                {
                    return;
                }

                // Mise à jour de la mesure
                EditedGroundMeasurement.IsZtConsistent = value == 0 ? (bool?)null : value == 1;
                DataChanged();
            }
        }

        /// <summary>
        /// Obtient la liste des états de la mise à la terre
        /// </summary>
        public IReadOnlyList<IDName> GroundingStates
        {
            get
            {
                return IDName.GetList(IDName.Lists.GroundingStates);
            }
        }

        /// <summary>
        /// Obtient ou définit l'état de la mise à la terre choisi
        /// </summary>
        public IDName SelectedGroundingState
        {
            get
            {
                return EditedGroundMeasurement?.GroundingState;
            }
            set
            {
                // Pas de mesure, pas de sélection ou valeur identique ?
                if (EditedGroundMeasurement == null || value == null || EditedGroundMeasurement.GroundingStateID == value.ID)
                {
                    return;
                }

                // Mise à jour de la mesure
                EditedGroundMeasurement.GroundingStateID = value.ID;
                DataChanged();
            }
        }

        /// <summary>
        /// Obtient ou définit un boolean indiquant si le parafoudre est déconnecté
        /// </summary>
        public bool IsLightningArresterDisconnected
        {
            get
            {
                return EditedGroundMeasurement?.IsLightningArresterDisconnected == true;
            }
            set
            {
                // Pas de mesure ou valeur identique ?
                if (EditedGroundMeasurement == null || IsLightningArresterDisconnected == value)
                {
                    return;
                }

                // Mise à jour de la mesure
                EditedGroundMeasurement.IsLightningArresterDisconnected = value;
                DataChanged();
            }
        }

        /// <summary>
        /// Obtient la mesure de mise à la terre éditée
        /// </summary>
        private GroundMeasurement EditedGroundMeasurement
        {
            get
            {
                return EditedBaseInspection as GroundMeasurement;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        /// <param name="p_dsData">Données de l'application</param>
        /// <param name="p_asSettings">Préferences de l'application</param>
        public GroundMeasurementDataPageViewModel(INavigationService navigationService, IDataService p_dsData, IApplicationSettings p_asSettings)
            : base(navigationService, p_dsData, p_asSettings)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Inspection éditée modifiée
        /// </summary>
        protected override void EditedInspectionChanged()
        {
            base.EditedInspectionChanged();

            // Mise à jour des données
            RaisePropertyChanged("IsMeasurementImpossible");
            RaisePropertyChanged("GroundImpedance");
            RaisePropertyChanged("SelectedContactImpedanceIndex");
            RaisePropertyChanged("SelectedGroundingState");
            RaisePropertyChanged("IsLightningArresterDisconnected");
        }

        /// <summary>
        /// Une donnée de la mesure a été modifiée par l'utilisateur
        /// </summary>
        /// <param name="p_strPropertyName">Nom de la propriété modifiée</param>
        private void DataChanged([System.Runtime.CompilerServices.CallerMemberName] string p_strPropertyName = null)
        {
            // Mise à jour de l'affichage
            RaisePropertyChanged(p_strPropertyName);

            // Chargement en cours ?
            if (AvoidSaveData)
            {
                return;
            }

            // Mise à jour de l'inspection
            SaveInspection();
        }
        #endregion
    }
}
