using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using ZXing;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// ViewModel pour la page de lecture d'un code-barre ; retourne le texte lu sous le paramètre
    /// "BarecodeScannerResult"
    /// </summary>
    public class BarcodeScannerPageViewModel : BaseViewModel
    {
        #region Attributes

        /// <summary>
        /// La caméra est active
        /// </summary>
        private bool m_bIsScanning = true;

        /// <summary>
        /// Les images de la caméra sont analysées
        /// </summary>
        private bool m_bIsAnalyzing = true;
        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit un boolean indiquant si la caméra est active
        /// </summary>
        public bool IsScanning
        {
            get
            {
                return m_bIsScanning;
            }
            set
            {
                SetProperty(ref m_bIsScanning, value);
            }
        }

        /// <summary>
        /// Obtient ou définit un boolean indiquant si les images de la caméra sont analysées
        /// </summary>
        public bool IsAnalyzing
        {
            get
            {
                return m_bIsAnalyzing;
            }
            set
            {
                SetProperty(ref m_bIsAnalyzing, value);
            }
        }

        /// <summary>
        /// Obtient la commande exécutée avec le code-barre lu
        /// </summary>
        public ICommand ScanResultCommand { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        public BarcodeScannerPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // Mise à jour du titre de la page
            Title = Properties.Resources.ScanBarcode;

            // Un seul résultat est retourné : l'analyse s'arrête au premier code lu
            ScanResultCommand = new DelegateCommand<Result>
            (
                async (p_rResult) =>
                {
                    // Arrêt de la lecture
                    IsAnalyzing = false;
                    IsScanning = false;

                    // Retour avec le texte lu
                    await NavigationService.GoBackAsync((ParameterNames.BarecodeScannerResult, (object)p_rResult.Text));
                },
                (p_rResult) =>
                {
                    // Résultat valide pendant l'analyse
                    return IsAnalyzing && p_rResult != null;
                }
            );
        }
        #endregion
    }
}
