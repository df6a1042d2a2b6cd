using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using TeldaVel.Services;
using Xamarin.Essentials;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// ViewModel de la page des photos et des remarques d'une inspection
    /// </summary>
    public class PicturesAndRemarksPageViewModel : BaseInspectionTabPageViewModel
    {
        #region Attributes

        /// <summary>
        /// Gestionnaire des photos
        /// </summary>
        private readonly IPicturesManager m_pmPictures;
        #endregion

        #region Properties

        /// <summary>
        /// Obtient les chemins des photos de l'inspection
        /// </summary>
        public ObservableCollection<string> Pictures { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Obtient ou définit les remarques de l'inspection
        /// </summary>
        public string Remarks
        {
            get
            {
                return EditedBaseInspection?.Remarks;
            }
            set
            {
                // Pas d'inspection ou valeur identique ?
                if (EditedBaseInspection == null || EditedBaseInspection.Remarks == value)
                {
                    return;
                }

                // Mise à jour de l'inspection
                EditedBaseInspection.Remarks = value;
                RaisePropertyChanged("Remarks");
                SaveInspection();
            }
        }

        /// <summary>
        /// Obtient la commande pour prendre une photo
        /// </summary>
        public ICommand TakeOnePictureCommand { get; private set; }

        /// <summary>
        /// Obtient la commande pour supprimer une photo (paramètre : chemin de la photo)
        /// </summary>
        public ICommand DeletePictureCommand { get; private set; }

        /// <summary>
        /// Obtient la commande pour ouvrir une photo dans la visionneuse (paramètre : chemin de la
        /// photo)
        /// </summary>
        public ICommand OpenPictureInViewerCommand { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService">Service de navigation de la page</param>
        /// <param name="p_dsData">Données de l'application</param>
        /// <param name="p_pmPictures">Gestionnaire des photos</param>
        public PicturesAndRemarksPageViewModel(INavigationService navigationService, IDataService p_dsData, IPicturesManager p_pmPictures)
            : base(navigationService, p_dsData)
        {
            // Récupère l'interface
            m_pmPictures = p_pmPictures;

            // Définition des commandes
            DefineCommands();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Définition des commandes
        /// </summary>
        private void DefineCommands()
        {
            // Définition de la commande pour prendre une photo
            TakeOnePictureCommand = new DelegateCommand
            (
                async () =>
                {
                    // Occupé pendant la prise de vue
                    IsBusy = true;

                    // Prend la photo (nulle si annulée)
                    var l_strFilePath = await m_pmPictures.TakePictureAsync(EditedBaseInspection.ID);
                    if (l_strFilePath != null)
                    {
                        Pictures.Add(l_strFilePath);
                    }

                    IsBusy = false;
                }
            );

            // Définition de la commande pour supprimer une photo
            DeletePictureCommand = new DelegateCommand<string>
            (
                async (p_strFilePath) =>
                {
                    // La photo est supprimée au prochain démarrage
                    await m_pmPictures.MarkPictureToDeleteAsync(p_strFilePath);
                    Pictures.Remove(p_strFilePath);
                }
            );

            // Définition de la commande pour ouvrir une photo dans la visionneuse
            OpenPictureInViewerCommand = new DelegateCommand<string>
            (
                async (p_strFilePath) =>
                {
                    // Ouvre la photo avec l'application du téléphone
                    await Launcher.OpenAsync(new OpenFileRequest(Title, new ReadOnlyFile(p_strFilePath)));
                }
            );
        }

        /// <summary>
        /// Charge les photos de l'inspection
        /// </summary>
        private async Task LoadPicturesAsync()
        {
            // Photos de l'inspection (sans celles marquées comme supprimées)
            var l_arstrFilePaths = await m_pmPictures.GetPicturesFilesPathsAsync(EditedBaseInspection.ID);

            // Mise à jour de la liste
            Pictures.Clear();
            l_arstrFilePaths.ForEach(X => Pictures.Add(X));
        }

        /// <summary>
        /// Inspection éditée modifiée
        /// </summary>
        protected override void EditedInspectionChanged()
        {
            base.EditedInspectionChanged();

            // Mise à jour des données
            RaisePropertyChanged("Remarks");
            LoadPicturesAsync();
        }
        #endregion
    }
}
