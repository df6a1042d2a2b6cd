using System;
using Prism.Navigation;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// Base des ViewModels affichant le pied de page d'activité (état occupé, activité en cours,
    /// progression et erreur)
    /// </summary>
    public class BaseActivityViewModel : BaseViewModel
    {
        #region Attributes

        /// <summary>
        /// Traitement en cours
        /// </summary>
        private bool m_bIsBusy;

        /// <summary>
        /// Une erreur est survenue
        /// </summary>
        private bool m_bHasError;

        /// <summary>
        /// Description de la dernière erreur
        /// </summary>
        private string m_strErrorDescription;

        /// <summary>
        /// Nom de l'image de l'activité
        /// </summary>
        private string m_strActivityIcon;

        /// <summary>
        /// Description de l'activité
        /// </summary>
        private string m_strActivityDescription;

        /// <summary>
        /// Détail de l'activité
        /// </summary>
        private string m_strActivityDetail;

        /// <summary>
        /// Progression de l'activité (0 à 1)
        /// </summary>
        private double m_dActivityProgress;

        /// <summary>
        /// La barre de progression est affichée
        /// </summary>
        private bool m_bIsProgressVisible;
        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit un boolean indiquant si un traitement est en cours
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return m_bIsBusy;
            }
            set
            {
                // Mise à jour de la valeur
                if (SetProperty(ref m_bIsBusy, value))
                {
                    // Gestion du changement d'état
                    IsBusyChanged();
                }
            }
        }

        /// <summary>
        /// Obtient ou définit un boolean indiquant si une erreur est survenue
        /// </summary>
        public bool HasError
        {
            get
            {
                return m_bHasError;
            }
            set
            {
                SetProperty(ref m_bHasError, value);
            }
        }

        /// <summary>
        /// Obtient ou définit la description de la dernière erreur
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                return m_strErrorDescription;
            }
            set
            {
                SetProperty(ref m_strErrorDescription, value);
            }
        }

        /// <summary>
        /// Obtient ou définit le nom de l'image de l'activité
        /// </summary>
        public string ActivityIcon
        {
            get
            {
                return m_strActivityIcon;
            }
            set
            {
                SetProperty(ref m_strActivityIcon, value);
            }
        }

        /// <summary>
        /// Obtient ou définit la description de l'activité
        /// </summary>
        public string ActivityDescription
        {
            get
            {
                return m_strActivityDescription;
            }
            set
            {
                SetProperty(ref m_strActivityDescription, value);
            }
        }

        /// <summary>
        /// Obtient ou définit le détail de l'activité (caché si nul)
        /// </summary>
        public string ActivityDetail
        {
            get
            {
                return m_strActivityDetail;
            }
            set
            {
                SetProperty(ref m_strActivityDetail, value);
            }
        }

        /// <summary>
        /// Obtient ou définit la progression de l'activité (0 à 1)
        /// </summary>
        public double ActivityProgress
        {
            get
            {
                return m_dActivityProgress;
            }
            set
            {
                SetProperty(ref m_dActivityProgress, value);
            }
        }

        /// <summary>
        /// Obtient ou définit un boolean indiquant si la barre de progression est affichée
        /// </summary>
        public bool IsProgressVisible
        {
            get
            {
                return m_bIsProgressVisible;
            }
            set
            {
                SetProperty(ref m_bIsProgressVisible, value);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        public BaseActivityViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gestion de l'état occupé changé
        /// </summary>
        protected virtual void IsBusyChanged()
        {
            // Un nouveau traitement commence sans l'erreur du précédent
            if (IsBusy)
            {
                HasError = false;
            }
        }

        /// <summary>
        /// Affiche une erreur dans le pied de page
        /// </summary>
        /// <param name="p_exError">Erreur survenue</param>
        public void SetError(Exception p_exError)
        {
            // Description de l'erreur
            ErrorDescription = p_exError.Message;

            // Mise à jour de l'activité
            ActivityIcon = "Failed";
            IsProgressVisible = false;
            HasError = true;
        }

        /// <summary>
        /// Affiche la fin réussie de l'activité
        /// </summary>
        public void SetStatusOK()
        {
            // Mise à jour de l'activité
            HasError = false;
            ErrorDescription = null;
            ActivityIcon = "Succeed";
            ActivityDescription = Properties.Resources.StatusOK;
            ActivityDetail = null;
            IsProgressVisible = false;
        }
        #endregion
    }
}
