using System.Threading.Tasks;
using Prism.Navigation;
using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// Base des ViewModels échangeant des données avec le nuage ; la connexion et la déconnexion
    /// sont affichées dans le pied de page d'activité
    /// </summary>
    public class BaseCloudDataExchangeViewModel : BaseActivityViewModel
    {
        #region Properties

        /// <summary>
        /// Obtient l'interface vers le nuage
        /// </summary>
        protected ICloudDataExchange CloudDataExchange { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        /// <param name="p_cdeDataExchange">Interface vers le nuage</param>
        public BaseCloudDataExchangeViewModel(INavigationService navigationService, ICloudDataExchange p_cdeDataExchange)
            : base(navigationService)
        {
            // Récupère l'interface
            CloudDataExchange = p_cdeDataExchange;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connexion au nuage ; une erreur de connexion est transmise à l'appelant
        /// </summary>
        protected async Task CloudConnectAsync()
        {
            // Mise à jour de l'activité
            ActivityIcon = "Cloud";
            ActivityDescription = Properties.Resources.CloudConnecting;

            // Connexion
            await CloudDataExchange.ConnectAsync();
        }

        /// <summary>
        /// Déconnexion du nuage
        /// </summary>
        protected async Task CloudDisconnectAsync()
        {
            // Mise à jour de l'activité
            ActivityIcon = "Cloud";
            ActivityDescription = Properties.Resources.CloudDisconnecting;

            // Déconnexion
            await CloudDataExchange.DisconnectAsync();
        }
        #endregion
    }
}
