using Prism.Mvvm;
using Prism.Navigation;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// Base de tous les ViewModels : titre de la page et service de navigation
    /// </summary>
    public class BaseViewModel : BindableBase, IInitialize, INavigationAware
    {
        #region Attributes

        /// <summary>
        /// Titre de la page
        /// </summary>
        private string m_strTitle;
        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit le titre de la page
        /// </summary>
        public string Title
        {
            get
            {
                return m_strTitle;
            }
            set
            {
                SetProperty(ref m_strTitle, value);
            }
        }

        /// <summary>
        /// Obtient le service de navigation de la page
        /// </summary>
        protected INavigationService NavigationService { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        public BaseViewModel(INavigationService navigationService)
        {
            // Mémorise le service de navigation
            NavigationService = navigationService;
        }
        #endregion

        #region Navigation events

        /// <summary>
        /// Initialise la vue lors de la première navigation vers la page
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// La page devient la page affichée
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// La page n'est plus la page affichée ; les clés ajoutées aux paramètres parviennent à la
        /// page atteinte
        /// </summary>
        /// <param name="parameters">Paramètres de navigation</param>
        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        #endregion
    }
}
