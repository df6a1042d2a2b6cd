using Prism.Navigation;
using TeldaVel.Models;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// Base des pages d'édition d'une inspection : l'inspection arrive par le paramètre
    /// "EditedGroundMeasurement" et chaque modification est enregistrée dans le package
    /// </summary>
    public abstract class BaseInspectionTabPageViewModel : BaseActivityViewModel
    {
        #region Attributes

        /// <summary>
        /// Données de l'application
        /// </summary>
        protected IDataService m_dsData;

        /// <summary>
        /// Inspection éditée
        /// </summary>
        private BaseInspection m_biEdited;

        /// <summary>
        /// Un enregistrement à la fois : chacun lit et écrit l'état de l'inspection en entier, le
        /// dernier écrit donc l'état le plus récent
        /// </summary>
        private readonly System.Threading.SemaphoreSlim m_ssSaving = new System.Threading.SemaphoreSlim(1);
        #endregion

        #region Properties

        /// <summary>
        /// Obtient l'inspection éditée
        /// </summary>
        public BaseInspection EditedBaseInspection
        {
            get
            {
                return m_biEdited;
            }
            private set
            {
                // Mise à jour de la valeur
                if (SetProperty(ref m_biEdited, value))
                {
                    // Les propriétés sont chargées depuis l'inspection sans l'enregistrer
                    AvoidSaveData = true;
                    EditedInspectionChanged();
                    AvoidSaveData = false;
                }
            }
        }

        /// <summary>
        /// Obtient un boolean indiquant que les données sont en cours de chargement et ne doivent
        /// pas être enregistrées
        /// </summary>
        protected bool AvoidSaveData { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        /// <param name="p_dsData">Données de l'application</param>
        public BaseInspectionTabPageViewModel(INavigationService navigationService, IDataService p_dsData)
            : base(navigationService)
        {
            // Récupère les données
            m_dsData = p_dsData;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Inspection éditée modifiée
        /// </summary>
        protected virtual void EditedInspectionChanged()
        {
            // Le titre désigne le pied de l'inspection
            Title = EditedBaseInspection?.Owner?.BarcodeAndName;
        }

        /// <summary>
        /// Enregistre l'inspection éditée dans le package
        /// </summary>
        protected async void SaveInspection()
        {
            // Pas d'inspection ?
            if (EditedBaseInspection == null)
            {
                return;
            }

            // Mise à jour de l'inspection
            await m_ssSaving.WaitAsync();
            try
            {
                await m_dsData.InsertUpdateItemAsync(EditedBaseInspection);
            }
            finally
            {
                m_ssSaving.Release();
            }
        }
        #endregion

        #region Navigation events

        /// <summary>
        /// Initialise la page avec l'inspection reçue
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Inspection à éditer ?
            if (parameters.ContainsKey("EditedGroundMeasurement"))
            {
                EditedBaseInspection = parameters.GetValue<BaseInspection>("EditedGroundMeasurement");
            }
        }
        #endregion
    }
}
