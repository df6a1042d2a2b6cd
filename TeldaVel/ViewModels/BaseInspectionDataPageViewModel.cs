using Prism.Navigation;
using TeldaVel.Models;
using TeldaVel.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// Page de type Général
    /// </summary>
    public abstract class BaseInspectionDataPageViewModel : BaseInspectionTabPageViewModel
    {
        /// <summary>
        /// Préferences de l'application
        /// </summary>
        protected IApplicationSettings m_asSettings;

        /// <summary>
        /// Inspecteur sélectionné
        /// </summary>
        private Inspector m_iSelectedInspector;

        /// <summary>
        /// Obtient la date et l'heure de l'inspection
        /// </summary>
        public DateTime? DateAndTime
        {
            get
            {
                // Retourne la date de création de l'inspection
                return EditedBaseInspection?.CreationTime;
            }
        }

        /// <summary>
        /// Obtient la liste des inspecteurs
        /// </summary>
        public IReadOnlyList<Inspector> Inspectors
        {
            get
            {
                // Only visible inspectors are listed, the same filter AddGroundMeasurement uses
                // for its default. A new list is built on each read.
                return m_dsData.Inspectors.Where
                (
                    (X) =>
                    {
                        return X.IsExternalVisible == true;
                    }
                ).ToList();
            }
        }

        /// <summary>
        /// Obtient ou définit l'inspecteur sélectionné
        /// </summary>
        public Inspector SelectedInspector
        {
            get
            {
                return m_iSelectedInspector;
            }
            set
            {
                // Valeur nulle ?
                if(value == null)
                {
                    return;
                }

                // Mise à jour de la valeur
                if (SetProperty(ref m_iSelectedInspector, value))
                {
                    // Avoid save ?
                    if(AvoidSaveData)
                    {
                        return;
                    }

                    // Mise à jour de l'inspecteur dans l'inspection
                    EditedBaseInspection.InspectorID = SelectedInspector.ID;

                    // Mise à jour de l'inspection
                    SaveInspection();

                    // Mémorise la dernière sélection
                    m_asSettings.LastSelectedInspectorID = SelectedInspector.ID;
                }
            }
        }

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="p_dsData">Données de l'application</param>
        public BaseInspectionDataPageViewModel(INavigationService navigationService, IDataService p_dsData, IApplicationSettings p_asSettings)
            : base(navigationService, p_dsData)
        {
            // Récupère les préferences
            m_asSettings = p_asSettings;
        }

        /// <summary>
        /// Inspection éditée modifiée
        /// </summary>
        protected override void EditedInspectionChanged()
        {
            base.EditedInspectionChanged();

            // Mise à jour des données
            RaisePropertyChanged("DateAndTime");
            // The selection is set from the inspection itself. A missing match gives null, which
            // the setter ignores.
            SelectedInspector = m_dsData.Inspectors.FirstOrDefault((X) => X.ID == EditedBaseInspection.InspectorID);
        }
    }
}
