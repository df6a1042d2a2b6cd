using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Renci.SshNet;
using TeldaVel.Models;
using TeldaVel.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows.Input;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Client.Result;
using TeldaVel.Views;
using WELRINEX.CustomMap;

namespace TeldaVel.ViewModels
{
    /// <summary>
    /// ViewModel pour la MainPage
    /// </summary>
    public class MainPageViewModel : BaseActivityViewModel
    {
        /// <summary>
        /// La vue est chargée
        /// </summary>
        private bool m_bIsLoaded;

        /// <summary>
        /// La vue est en mode sans carte
        /// </summary>
        private bool m_bIsSafeMode;

        /// <summary>
        /// Données de l'application
        /// </summary>
        private readonly IDataService m_dsData;

        /// <summary>
        /// Préferences de l'application
        /// </summary>
        private readonly IApplicationSettings m_asSettings;

        /// <summary>
        /// Interface vers le nuage
        /// </summary>
        private readonly ICloudDataExchange m_cdeExchange;

        /// <summary>
        /// Gestionnaire de popup
        /// </summary>
        private readonly IPageDialogService m_pdsDialog;

        /// <summary>
        /// Gestionnaire de picture
        /// </summary>
        private readonly IPicturesManager m_pmPictures;

        /// <summary>
        /// Definition d'affichage de la vue sur la carte
        /// </summary>
        private MapSpan m_msMapDisplaySpan;

        /// <summary>
        /// Pion actuellement sélectionné sur la carte
        /// </summary>
        private CustomPin m_cpSelected;

        /// <summary>
        /// Pied actuellement sélectionné
        /// </summary>
        private Pole m_pSelected;

        /// <summary>
        /// Pion de mise en valeur d'un pied sélectionné
        /// </summary>
        private CustomPin m_cpHighlightedPole;

        /// <summary>
        /// Obtient un boolean indiquant si la vue est chargée
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return m_bIsLoaded;
            }
            set
            {
                // Busy-dependent state is refreshed only on the change to true. CanExecuteCommands
                // needs IsLoaded, so commands stay disabled until the view is loaded.
                if (SetProperty(ref m_bIsLoaded, value))
                {
                    if (IsLoaded)
                    {
                        // Mise à jour de l'activité
                        IsBusyChanged();

                        // Coordonnées du centre des zooms faits pendant le chargement
                        RaisePropertyChanged("MapCenterCoordinates");
                    }
                }
            }
        }

        /// <summary>
        /// Obtient ou définit un boolean indiquant si la vue est en mode sans carte
        /// </summary>
        public bool IsSafeMode
        {
            get
            {
                return m_bIsSafeMode;
            }
            set
            {
                SetProperty(ref m_bIsSafeMode, value);
            }
        }

        /// <summary>
        /// Obtient la collection des pins des pieds
        /// </summary>
        public ObservableCollection<CustomPin> PolePins { get; } = new ObservableCollection<CustomPin>();

        /// <summary>
        /// Obtient la description du package chargé
        /// </summary>
        public string PackageDescription
        {
            get
            {
                // Package chargé ?
                if (CurrentPackage == null)
                {
                    return Properties.Resources.NoPackage;
                }

                // Retourne la description
                return CurrentPackage?.Description.SmallDescription;
            }
        }

        /// <summary>
        /// Obtient la commmande pour le menu principal
        /// </summary>
        public ICommand MainMenuCommand { get; private set; }

        /// <summary>
        /// Obtient la commmande pour tout zoomer
        /// </summary>
        public ICommand ZoomAllCommand { get; private set; }

        /// <summary>
        /// Obtient la commmande pour la recherche de codebarre
        /// </summary>
        public ICommand FindBarcodeCommand { get; private set; }

        /// <summary>
        /// Obtient la commmande pour éditer la mesure de mise à la terre
        /// </summary>
        public ICommand EditGroundMeasurementCommand { get; private set; }

        /// <summary>
        /// Obtient les coordonnées du centre de la vue (format NMEA)
        /// </summary>
        public string MapCenterCoordinates
        {
            get
            {
                // Vérifie l'état de la map
                if(MapDisplaySpan == null)
                {
                    return null;
                }

                // Format les coordonnées NMEA
                #region Format de l'affichage
                var l_strLatitude = DegreeToDegreeMinutesSeconds(MapDisplaySpan.Center.Latitude);
                var l_strLongitude = DegreeToDegreeMinutesSeconds(MapDisplaySpan.Center.Longitude);
                return string.Format("{0:0.00000}, {1:0.00000}\n{2}, {3}", MapDisplaySpan.Center.Latitude, MapDisplaySpan.Center.Longitude, l_strLatitude, l_strLongitude);
                #endregion
            }
        }

        /// <summary>
        /// Obtient ou définit la definition d'affichage de la vue sur la carte
        /// </summary>
        public MapSpan MapDisplaySpan 
        { 
            get
            {
                return m_msMapDisplaySpan;
            }
            set
            {
                // The text coordinates are raised only once the view is loaded. Span changes made
                // during Initialize (ZoomAll, ZoomOnPole) do not notify MapCenterCoordinates by
                // themselves: IsLoaded raises it once the view is loaded.
                if (SetProperty(ref m_msMapDisplaySpan, value) && IsLoaded)
                {
                    // Mise à jour des coordonnées
                    RaisePropertyChanged("MapCenterCoordinates");
                }
            }
        }

        /// <summary>
        /// Obtient ou définit le pion actuellement sélectionné
        /// </summary>
        public CustomPin SelectedPin 
        {
            get
            {
                return m_cpSelected;
            }
            set
            {
                // Ignore les reselections du même pion
                if ((value?.Tag as BaseGuid)?.ID == (SelectedPin?.Tag as BaseGuid)?.ID)
                {

                }
                else
                {
                    // Mise à jour de la valeur
                    if (SetProperty(ref m_cpSelected, value))
                    {
                        #region Sélection depuis la carte
                        // Aller chercher le lien
                        if (value?.Tag is Pole l_pSelected)
                        {
                            // Stocke le pied sélectionné
                            SelectedPole = l_pSelected;
                        }

                        // Pin vide ?
                        if (SelectedPin == null)
                        {
                            // Suppression du pointeur de pais
                            RemoveHighlightPin(m_cpHighlightedPole);
                        }
                        #endregion

                        // Update les commandes
                        RaisePoleDetailCommandsCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Indique si il est possible d'éditer une mésure
        /// </summary>
        public bool CanEditMeasurement
        {
            get
            {
                // Execution possible ?
                if(CanExecuteCommands == false)
                {
                    return false;
                }

                // Pole sélectionné ?
                if(SelectedPole == null)
                {
                    return false;
                }

                // On peut
                return true;
            }
        }

        /// <summary>
        /// Package actuellement chargé
        /// </summary>
        private Package CurrentPackage
        {
            get
            {
                return m_dsData?.CurrentPackage;
            }
        }

        /// <summary>
        /// Obtient ou définit la ligne associé au pied sélectionné
        /// </summary>
        public string SelectedPoleLine
        {
            get
            {
                return SelectedPole?.Owner.Description;
            }
        }

        /// <summary>
        /// Obtient ou définit le numéro associé au pied sélectionné
        /// </summary>
        public string SelectedPoleNumber
        {
            get
            {
                return SelectedPole?.BarcodeAndName;
            }
        }

        /// <summary>
        /// Obtient ou définit le label associé au pied sélectionné
        /// </summary>
        public string SelectedPoleLabel
        {
            get
            {
                return SelectedPole?.Label;
            }
        }

        /// <summary>
        /// Obtient ou définit les dates associés aux inspections de mise à la terre
        /// </summary>
        public string SelectedPoleMeasurementDates
        {
            get
            {
                return SelectedPole?.InspectionDates;
            }
        }

        /// <summary>
        /// Obtient ou définit le pied sélectionné
        /// </summary>
        private Pole SelectedPole 
        {
            get
            {
                return m_pSelected;
            }
            set
            {
                // Mise à jour de la valeur
                if (SetProperty(ref m_pSelected, value))
                {
                    #region Sélection du pied actuellement actif
                    // Valeur ?
                    if (SelectedPole != null)
                    {
                        // Mise à jour de la sélection
                        var l_cpSelected = FindPin(SelectedPole.ID);

                        // Pion introuvable ?
                        if(l_cpSelected == null)
                        {
                            // A pole without a pin, such as one with no coordinates, stops here.
                            // SelectedPole holds the new value, but the details, command states
                            // and stored LastSelectedPoleID are not refreshed.
                            return;
                        }

                        SelectedPin = l_cpSelected;

                        // Mise en valeur du pied
                        HighlightItemPin(l_cpSelected, SelectedPole);
                    }
                    else
                    {
                        // Clearing the pin also removes the highlight pin through the SelectedPin
                        // setter.
                        SelectedPin = null;
                    }
                   
                    // Mise à jour des détails du pied sélectionné
                    RaiseSelectedItemDetailChanged();

                    // Mise à jour des commandes des poles
                    RaisePoleDetailCommandsCanExecuteChanged();
                    #endregion

                    #region Stockage de la référence dans les préférences
                    // Stocke l'ID du pied sélectionné
                    m_asSettings.LastSelectedPoleID = SelectedPole?.ID;
                    #endregion
                }
            }
        }

        /// <summary>
        /// Indique si il est possible d'exécuter des commandes sur la page
        /// </summary>
        private bool CanExecuteCommands
        {
            get
            {
                // Attente d'un traitement ?
                if (IsBusy || IsLoaded == false || CurrentPackage == null)
                {
                    return false;
                }

                // La commande
                return true;
            }
        }

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="navigationService"></param>
        public MainPageViewModel(INavigationService navigationService, IDataService p_dsData, IApplicationSettings p_asSettings, ICloudDataExchange p_cdeExchange, IPageDialogService p_pdsDialog, IPicturesManager p_pmPictures)
            : base(navigationService)
        {
            // Mise à jour du titre des pages
            Title = App.Description;
            
            // Récupère l'interface
            m_dsData = p_dsData;
            m_asSettings = p_asSettings;
            m_cdeExchange = p_cdeExchange;
            m_pdsDialog = p_pdsDialog;
            m_pmPictures = p_pmPictures;

            // Définition des commandes 
            DefineCommands();
        }

        /// <summary>
        /// Gestion de l'état occupé changé
        /// </summary>
        protected override void IsBusyChanged()
        {
            // Must run after the base so the commands read the new IsBusy value.
            base.IsBusyChanged();

            // Mise à jour des commandes
            ((DelegateCommand)MainMenuCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ZoomAllCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)FindBarcodeCommand).RaiseCanExecuteChanged();
            RaisePoleDetailCommandsCanExecuteChanged();
        }

        /// <summary>
        /// Définition des commandes
        /// </summary>
        private void DefineCommands()
        {
            // Définition de la commande pour le menu principal
            MainMenuCommand = new DelegateCommand
            (
                async () =>
                {
                    // Indique l'état d'occupation
                    IsBusy = true;

                    // Ouvre la page
                    await NavigationService.NavigateAsync("MainMenuPopupPage");
                },
                () =>
                {
                    // Traitement en attente
                    return IsBusy == false;
                }
            );

            // Définition de la commande pour tout zoomer
            ZoomAllCommand = new DelegateCommand
            (
                () =>
                {
                    // Affiche tout
                    ZoomAll();
                },
                () =>
                {
                    // Execution de la commande
                    return CanExecuteCommands;
                }
            );

            // Définition de la commande pour rechercher un code barre
            FindBarcodeCommand = new DelegateCommand
            (
                async () =>
                {
                    // Indique l'état d'occupation
                    IsBusy = true;

                    // Ouvre la page
                    await NavigationService.NavigateAsync("BarcodeScannerPage");
                },
                () =>
                {
                    // Execution de la commande
                    return CanExecuteCommands;
                }
            );

            // Définition de la commande pour ouvrir la fiche d'un pied
            EditGroundMeasurementCommand = new DelegateCommand
            (
                async () =>
                {
                    // Edition de la mise à la terre
                    await EditGroundMeasurementAsync();
                },
                () =>
                {
                    // Execution de la commande
                    return CanEditMeasurement;
                }
            );
        }

        /// <summary>
        /// Méthode pour raffraichir l'état des commandes des poles
        /// </summary>
        private void RaisePoleDetailCommandsCanExecuteChanged()
        {
            // Mise à jour de la propriété
            RaisePropertyChanged("CanEditMeasurement");
            ((DelegateCommand)EditGroundMeasurementCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Converti une valeur d'un Deg.Deg en Deg°Min'Sec''
        /// </summary>
        /// <param name="p_dValue">Valeur à convertir</param>
        /// <returns>Valeur en Deg°Min'Sec''</returns>
        private string DegreeToDegreeMinutesSeconds(double? p_dValue)
        {
            // Valeur nulle ?
            if(p_dValue.HasValue == false)
            {
                return null;
            }

            // Calcul, sur la valeur absolue (le signe est affiché devant)
            var l_dAbsolute = Math.Abs(p_dValue.Value);
            var l_dDegree = Math.Floor(l_dAbsolute);
            // Degrees, minutes, seconds and tenths of a second are each taken from the fractional
            // part of the previous unit. Example: 45.5125 gives 45, 0.5125*60 = 30.75 min, 0.75*60
            // = 45 s and 0 tenths, shown as 45°30'45"00.
            var l_dMinute = (l_dAbsolute - l_dDegree) * 60;
            // The third format field is seconds and the fourth is tenths. A negative value keeps
            // its sign in front, so -1.5 gives -01°30'00"00.
            var l_dSecond = (l_dMinute - Math.Floor(l_dMinute)) * 60;
            var l_dTenth = (l_dSecond - Math.Floor(l_dSecond)) * 10;
            l_dMinute = Math.Floor(l_dMinute);
            l_dSecond = Math.Floor(l_dSecond);
            l_dTenth = Math.Floor(l_dTenth);

            // Affiche
            return (p_dValue.Value < 0 ? "-" : "") + string.Format("{0:00}°{1:00}'{2:00}\"{3:00}", l_dDegree, l_dMinute, l_dSecond, l_dTenth);
        }

        /// <summary>
        /// Chargement du package depuis un dossier
        /// </summary>
        /// <param name="p_strPackageFolderPath">Path du package</param>
        private async Task LoadPackageFromFolderAsync(string p_strPackageFolderPath)
        {
            // Chargement d'un nouveau package
            var l_pdPackage = new PackageDescription(p_strPackageFolderPath);

            // Charge le package
            await LoadPackageAsync(l_pdPackage);
        }

        /// <summary>
        /// Charge un package depuis sa description
        /// </summary>
        /// <param name="p_pdDescription">Description du package</param>
        private async Task LoadPackageAsync(PackageDescription p_pdDescription)
        {
            // Package correct ?
            if (p_pdDescription?.IsValid == false)
            {
                return;
            }
            #region Ecriture des opérations en attente
            // Mise à jour des données
            ActivityIcon = "Save";
            ActivityDescription = Properties.Resources.WritePendingOperations;

            // Ecriture des opérations en attente
            await Task.Delay(50);
            await m_dsData.WritePendingOperationsAsync(m_cdeExchange);
            #endregion

            #region Mise à jour sur la vue
            // Mise à jour des données
            ActivityIcon = "LoadPackage";
            ActivityDescription = Properties.Resources.LoadingPackage;

            // Chargement du package mobile
            await Task.Delay(50);
            await m_dsData.SetCurrentPackageAsync(p_pdDescription);

            // Mise à jour des pins sur la carte
            UpdateMapPins();
            ZoomAll();

            // Mémorisation comme dernier package ouvert
            m_asSettings.LastSelectedPackageFolderPath = p_pdDescription?.PackageFolderPath;

            #region Mise à jour des propriétées
            // Mise à jour des propriétées
            RaisePropertyChanged("PackageDescription");
            #endregion

            // Mise à jour du statut
            SetStatusOK();
            #endregion
        }

        /// <summary>
        /// Efface les pins des pieds
        /// </summary>
        private void ClearMapPins()
        {
            // Suppression des pins
            PolePins.Clear();
            // Fields are reset directly, without their setters. This avoids raising notifications
            // and calling RemoveHighlightPin on a list that was just cleared. SelectedPole keeps
            // its value.
            m_cpHighlightedPole = null;
            m_cpSelected = null;
        }

        /// <summary>
        /// Mise à jour du pin d'un pied
        /// </summary>
        /// <param name="p_cpData">Pin à mettre à jour</param>
        public void UpdatePinIcon(CustomPin p_cpData)
        {
            // Aller calcul la couleur
            var l_pPole = p_cpData.Tag as Pole;

            // Pas de ground mesure ?
            string l_strIconName = null;
            string l_strColor = null;
            if (l_pPole.HasGroundMeasurement == false)
            {
                // Mise à jour de l'icone             
                l_strIconName = "IconWhite";
                l_strColor = "#FFFFFF";
            }
            else
            {
                // Only Good, Passable and Bad have a fixed colour. Any other result is blue when
                // measuring was impossible, otherwise gray.
                switch (l_pPole.LastGroundMeasurement.Result)
                {
                    case GroundMeasurementResults.Good:
                        l_strIconName = "IconGreen";
                        l_strColor = "#267F00";
                        break;

                    case GroundMeasurementResults.Passable:
                        l_strIconName = "IconLightGreen";
                        l_strColor = "#4CFF00";
                        break;

                    case GroundMeasurementResults.Bad:
                        l_strIconName = "IconOrange";
                        l_strColor = "#FFAA00";
                        break;

                    default:
                        // Si mesure impossible
                        if (l_pPole.LastGroundMeasurement.IsMeasurementPossible == false)
                        {
                            // Mise à jour de l'icone
                            l_strIconName = "IconBlue";
                            l_strColor = "#7FC9FF";
                        }
                        else
                        {
                            // Mise à jour de l'icone
                            l_strIconName = "IconGray";
                            l_strColor = "#808080";
                        }
                        break;
                }
            }

            // Couleur identique ?
            if(p_cpData.IconName == l_strIconName)
            {
                return;
            }

            // Création de l'icone
            var l_dReplace = new Dictionary<string, string>
            {
                { "{PoleFillColor}", l_strColor }
            };
            // The placeholder {PoleFillColor} in the SVG resource is replaced by the chosen
            // colour. The icon size is 25, against 35 for the selection pin.
            p_cpData.SetSvgIconImage(Properties.Resources.PoleWithGrounding, 25, l_strIconName, l_dReplace);
        }

        /// <summary>
        /// Ajoute un pin pour un pied
        /// </summary>
        /// <param name="p_pData">Description d'un pied</param>
        private void AddPolePin(Pole p_pData)
        {
            // Pied valide ?
            if (p_pData.HasCoordinates == true)
            {
                // Création du pin
                var l_cpNew = new CustomPin()
                {
                    Label = p_pData.Description,
                    Position = new Position(p_pData.Position.Value.X, p_pData.Position.Value.Y),
                    Tag = p_pData
                };

                // Mise à jour du pin
                UpdatePinIcon(l_cpNew);

                // Ajout du pin
                PolePins.Add(l_cpNew);
            }
        }

        /// <summary>
        /// Mise à jour des Pins
        /// </summary>
        private void UpdateMapPins()
        {
            // Suppression des pins existants
            ClearMapPins();

            // Pas de package ?
            if (CurrentPackage == null)
            {
                return;
            }

            // Préparation de la mise à jour
            ActivityIcon = "DrawPolesOnMap";
            ActivityDescription = Properties.Resources.DrawPolesOnMap;
            IsProgressVisible = true;

            // Pour tous les pieds du package
            var l_lstPoles = CurrentPackage.Poles;
            var l_nCount = 0;
            foreach(var l_Item in l_lstPoles)
            {
                // Progress is taken before each add, so it runs from 0 to (n-1)/n. For 4 poles
                // that is 0, 0.25, 0.5 and 0.75. An empty list never divides.
                ActivityProgress = (double)l_nCount++ / l_lstPoles.Count;
                AddPolePin(l_Item);
            }
        }

        /// <summary>
        /// Affiche toute la couche
        /// </summary>
        private void ZoomAll()
        {
            // Pas d'enveloppe ?
            if (CurrentPackage == null || CurrentPackage.Bounds == null)
            {
                return;
            }

            // Calcul de la position et du radiant
            var l_pPosition = Base2DCoordinatesItem.GetCenter(CurrentPackage.Bounds.Value);
            var l_pCenter = new Position(l_pPosition.X, l_pPosition.Y);
            // A floor of 50 m keeps a package with one pole, or with poles at the same spot, from
            // giving a zero radius.
            var l_dRadius = Math.Max(Base2DCoordinatesItem.GetRadius(CurrentPackage.Bounds.Value), 50);  // Minimum de 50m

            // Mise en place de la nouvelle position
            MapDisplaySpan = MapSpan.FromCenterAndRadius(l_pCenter, new Distance(l_dRadius));
        }

        /// <summary>
        /// Zoom sur un pied
        /// </summary>
        /// <param name="p_pToShow">Pied à montrer</param>
        private void ZoomOnPole(Pole p_pToShow)
        {
            // Problème de pin ?
            if (p_pToShow == null)
            {
                return;
            }

            // Sans emplacement ?
            if(p_pToShow.HasCoordinates == false)
            {
                return;
            }

            // Utilisation du rayon actuel de la vue
            var l_dRadius = MapDisplaySpan?.Radius;
            // The current zoom is kept when it is already 75 m or closer. A wider view, or no view
            // at all, is narrowed to 75 m.
            if (l_dRadius == null || l_dRadius.Value.Meters > 75)
            {
                // Distance choisie de 75 mètres
                l_dRadius = new Distance(75);
            }

            // Zoom sur le pin
            var l_pCenter = new Position(p_pToShow.Position.Value.X, p_pToShow.Position.Value.Y);
            MapDisplaySpan = MapSpan.FromCenterAndRadius(l_pCenter, l_dRadius.Value);
        }

        /// <summary>
        /// Suppression d'un highlight
        /// </summary>
        /// <param name="p_cpHighlight">Highlight à supprimer</param>
        private void RemoveHighlightPin(CustomPin p_cpHighlight)
        {
            // Pas de pin de surbrillance ?
            if (p_cpHighlight == null)
            {
                return;
            }

            // Pin de mauvaise qualité ??
            if (p_cpHighlight.IconName.Contains("Select") == false)
            {
                throw new InvalidOperationException("Unable to remove highlight pin without \"Select\" image name");
            }

            // Suppression du pin
            var l_nIndex = 0;
            while (l_nIndex < PolePins.Count)
            {
                // Aller récupérer la définition du pin
                var l_cpPin = PolePins[l_nIndex];

                // Pin à supprimer ?
                if (l_cpPin.IconName == p_cpHighlight.IconName)
                {
                    // Suppression directement dans le thread courant ?
                    if (MainThread.IsMainThread)
                    {
                        PolePins.RemoveAt(l_nIndex);
                    }
                    else
                    {
                        // The index is captured now but used later on the main thread. The list
                        // must not change in between for the right pin to be removed.
                        MainThread.BeginInvokeOnMainThread
                        (
                            () =>
                            {
                                PolePins.RemoveAt(l_nIndex);
                            }
                        );
                    }

                    // Pin déjà trouvé
                    break;
                }

                // Passe au pin suivant
                l_nIndex++;
            }
        }

        /// <summary>
        /// Ajout d'un highlight
        /// </summary>
        /// <param name="p_cpHighlight">Highlight à ajouter</param>
        private void AddHighlightPin(CustomPin p_cpHighlight)
        {
            // Pin de mauvaise qualité ??
            if (p_cpHighlight.IconName.Contains("Select") == false)
            {
                throw new InvalidOperationException("Unable to add highlight pin without \"Select\" image name");
            }

            // Recherche d'un pin existant
            var l_nCount = PolePins.Count;
            for(var l_nIndex = 0; l_nIndex < l_nCount; l_nIndex++)
            {
                // Récupère le pin courant
                var l_cpPin = PolePins[l_nIndex];
                if (l_cpPin.IconName == p_cpHighlight.IconName)
                {
                    // Pin déjà existant
                    return;
                }
            }

            // Ajout du pin dans le thread d'affichage
            MainThread.BeginInvokeOnMainThread
            (
                () =>
                {
                    // Ajoute le pin
                    PolePins.Add(p_cpHighlight);
                }
            );
        }

        /// <summary>
        /// Ajoute une mesure de mise à la terre
        /// </summary>
        /// <param name="p_pOwner">Pied à ajouter</param>
        private GroundMeasurement AddGroundMeasurement(Pole p_pOwner)
        {
            // Création de la nouvelle inspection
            return new GroundMeasurement(p_pOwner)
            {
                InspectorID = m_asSettings.LastSelectedInspectorID ?? m_dsData.Inspectors.First((X) => X.IsExternalVisible == true).ID
            };
        }

        /// <summary>
        /// Demande la permission de l'application
        /// </summary>
        /// <typeparam name="T">Type de la permission</typeparam>
        /// <param name="p_strRationaleTitle">Titre lors de l'affichage d'une raison de la demande</param>
        /// <param name="p_strRationaleMessage">Message lors de l'affichage d'une raison de la demande</param>
        /// <returns>True si accord, sinon False</returns>
        private async Task<bool> AskForPermissionAsync<T>(string p_strRationaleTitle = null, string p_strRationaleMessage = null) where T : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            // Vérifie si la permission est accordé
            var l_psResult = await Permissions.CheckStatusAsync<T>();
            // The system prompt appears only when the permission is not already granted.
            if (l_psResult != PermissionStatus.Granted)
            {
                // Demande la permission à l'utilisateur
                l_psResult = await Permissions.RequestAsync<T>();
            }

            // Affiche une explication sur l'utilisation de la permission ?
            if (Permissions.ShouldShowRationale<T>())
            {
                // Montre la raison de l'usage de la permission
                await m_pdsDialog.DisplayAlertAsync(p_strRationaleTitle, p_strRationaleMessage, Properties.Resources.OK);
            }

            // Permission validée
            if (l_psResult != PermissionStatus.Granted)
            {
                // Permission refusée
                return false;
            }

            // Permission acceptée
            return true;
        }

        /// <summary>
        /// Recherche un pin grâce à son ID
        /// </summary>
        /// <param name="p_gItemID">ID de l'item à rechercher</param>
        /// <returns>Pin associé, sinon Null</returns>
        private CustomPin FindPin(Guid? p_gItemID)
        {
            // Pas d'id ?
            if(p_gItemID == null)
            {
                return null;
            }

            // Recherche du pin
            foreach(var l_cpPin in PolePins)
            {
                // Exclusion des pins de mise en surbril
                if (l_cpPin.IconName.Contains("Select") == true)
                {
                    continue;
                }

                // Recherche de l'élement
                if (l_cpPin.Tag is BaseGuid l_bgData && l_bgData.ID == p_gItemID.Value)
                {
                    return l_cpPin;
                }
            }

            // Pin non trouvé
            return null;
        }

        /// <summary>
        /// Met en valeur le pin correspondant un élément de la lists
        /// </summary>
        /// <param name="p_cpToHighlight">Pin à mettre en valeur</param>
        /// <param name="p_bciLinked">Données associé</param>
        private void HighlightItemPin(CustomPin p_cpToHighlight, Base2DCoordinatesItem p_bciLinked)
        {
            // Premier pin à mettre en valeur ?
            if (m_cpHighlightedPole == null)
            {
                // Création du pin de selection
                m_cpHighlightedPole = new CustomPin()
                {
                    Label = p_bciLinked.Description, 
                    Position = p_cpToHighlight.Position, 
                    Tag = p_bciLinked
                };
                m_cpHighlightedPole.SetSvgIconImage(Properties.Resources.PoleSelected, 35, "PoleSelected");
                // m_cpHighlightedPole is set before the add is queued, so later calls take the
                // move path even if the add has not run yet.
                AddHighlightPin(m_cpHighlightedPole);
            }
            else
            {
                // Mise à jour dans la thread qui affiche
                MainThread.BeginInvokeOnMainThread
                (
                    () =>
                    {
                        // Mise à jour du texte et de l'ID du pin de selection
                        m_cpHighlightedPole.Label = p_bciLinked.Description;
                        m_cpHighlightedPole.Tag = p_bciLinked;

                        // Déplace le pin
                        m_cpHighlightedPole.SetLocation(p_cpToHighlight.Position.Latitude, p_cpToHighlight.Position.Longitude);

                        // Affiche
                        AddHighlightPin(m_cpHighlightedPole);
                    }
                );
            }
        }

        /// <summary>
        /// Mise à jour des détails du pied sélectionné
        /// </summary>
        private void RaiseSelectedItemDetailChanged()
        {
            // Mise à jour des propriétées
            RaisePropertyChanged("SelectedPoleLine");
            RaisePropertyChanged("SelectedPoleNumber");            
            RaisePropertyChanged("SelectedPoleLabel");
            RaisePropertyChanged("SelectedPoleMeasurementDates");
        }

        /// <summary>
        /// Edite la mesure de mise à la terre modifiée
        /// </summary>
        private async Task EditGroundMeasurementAsync()
        {
            // Occupé
            IsBusy = true;

            // Créer une nouvelle inspection ?
            var l_bCreateNew = !SelectedPole.HasGroundMeasurement;
            // An old last measurement leads to a new one only after confirmation. Cancelling
            // clears busy, because no navigation follows.
            if (SelectedPole.LastGroundMeasurement?.IsOld == true)
            {
                // Confirmation
                if (await m_pdsDialog.DisplayAlertAsync(Properties.Resources.Confirmation, Properties.Resources.OldGroundMeasurementCreateNewConfirmation, Properties.Resources.OK, Properties.Resources.Cancel) == false)
                {
                    IsBusy = false;
                    return;
                }

                // Ajout de l'inspection
                l_bCreateNew = true;
            }

            // Si création d'une nouvelle inspection
            if(l_bCreateNew == true)
            {
                // Ajout de l'inspection
                var l_imInspection = AddGroundMeasurement(SelectedPole);

                // Emmagasine la nouvelle mesure
                await m_dsData.InsertUpdateItemAsync(l_imInspection);
            }

            // Affiche la mesure à l'utilisateur
            var l_npParameters = new NavigationParameters
            {
                { "EditedGroundMeasurement", SelectedPole.LastGroundMeasurement }
            };
            // IsBusy stays true. OnNavigatedTo clears it when the edit page returns with
            // "EditedGroundMeasurement".
            await NavigationService.NavigateAsync("EditGroundMeasurementPage", l_npParameters);
        }

        /// <summary>
        /// Trouve un code-barre et affiche un message en cas d'erreur
        /// </summary>
        /// <param name="p_strBarcode">Code-barre à trouver</param>
        /// <returns>True si le traitement doit rester occupé</returns>
        private async Task<bool> FindBarcodeAsync(string p_strBarcode)
        {
            // On nettoie la variable du numéro de code barre lu via l'appareil mobile pour enlever les caractères encombrants
            string l_strCleanedBarcode = Pole.CleanBarcode(p_strBarcode);
            // Recherche le pied
            var l_pPole = CurrentPackage.FindPole(l_strCleanedBarcode);

            // Pied introuvable ?
            if (l_pPole == null)
            {
                var l_strMessage = string.Format(Properties.Resources.BarcodePoleNotFound, l_strCleanedBarcode);
                await m_pdsDialog.DisplayAlertAsync(Properties.Resources.PoleNotFoundTitle, l_strMessage, Properties.Resources.OK);
                return false;
            }

            // Scanning the pole already selected leaves the selection and zoom unchanged.
            if (l_pPole.ID != SelectedPole?.ID)
            {
                // Sélection du pied correspondant
                SelectedPole = l_pPole;

                // Zoom sur le pied
                ZoomOnPole(SelectedPole);
            }

            // Traitement terminé
            return false;
        }

        /// <summary>
        /// Initialise la vue
        /// </summary>
        /// <param name="parameters">Paramètres</param>
        public override async void Initialize(INavigationParameters parameters)
        {
            // Non traité
            base.Initialize(parameters);          

            // Pas de lancement normal ?
            if (m_asSettings.LastLaunchSucceed == false)
            {
                // Permet un nouveau lancement normal
                m_asSettings.LastLaunchSucceed = true;

                // Affiche sans carte et retour
                IsLoaded = true;
                IsSafeMode = true;
                return;
            }

            // Remet en attente le lancement normal
            m_asSettings.LastLaunchSucceed = false;

            // Validation local
            var l_bSucceed = true;

            #region Accord sur les permissions
            // Autorisation de localisation
            if (l_bSucceed == true)
            {
                l_bSucceed = await AskForPermissionAsync<Permissions.LocationWhenInUse>(Properties.Resources.RationaleLocationTitle, Properties.Resources.RationaleLocationMessage);
            }

            // Autorisation de stockage
            if (l_bSucceed == true)
            {
                l_bSucceed = await AskForPermissionAsync<Permissions.StorageWrite>(Properties.Resources.RationaleStorageTitle, Properties.Resources.RationaleStorageMessage);
            }

            // Autorisation de caméra
            if (l_bSucceed == true)
            {
                l_bSucceed = await AskForPermissionAsync<Permissions.Camera>(Properties.Resources.RationaleCameraTitle, Properties.Resources.RationaleCameraMessage);
            }
            #endregion

            // Suppression des photos marquées comme supprimées
            await m_pmPictures.DeleteMarkedPicturesAsync();

            #region Lancement normal

            #region Chargement du dernier package sélectionné
            // Si chargement on doit charger le dernier package accédé
            if (l_bSucceed == true)
            {
                // Si le package existe toujours
                if (string.IsNullOrEmpty(m_asSettings.LastSelectedPackageFolderPath) == false)
                {
                    // Chargement du package
                    await LoadPackageFromFolderAsync(m_asSettings.LastSelectedPackageFolderPath);

                    // Si un package valide est chargé
                    if (CurrentPackage != null)
                    {
                        // Sélection du pied lors de la fermeture de l'application
                        if (m_asSettings.LastSelectedPoleID.HasValue)
                        {
                            // Sélection du pied précédent
                            SelectedPole = CurrentPackage.Poles.FirstOrDefault((X) => X.ID == m_asSettings.LastSelectedPoleID.Value);

                            // Zoom sur le pied
                            ZoomOnPole(SelectedPole);
                        }
                    }
                }
            }
            #endregion

            // Mémorise le démarrage normal
            if (l_bSucceed == true)
            {
                m_asSettings.LastLaunchSucceed = true;
            }

            // Lancement réussi ?
            if (l_bSucceed == true)
            {
                // Affichage de la vue
                IsLoaded = true;
            }
            #endregion
        }

        /// <summary>
        /// Gestion de l'affichage de la page
        /// </summary>
        /// <param name="p_npParameters">Paramètres</param>
        public override async void OnNavigatedTo(INavigationParameters p_npParameters)
        {
            base.OnNavigatedTo(p_npParameters);

            // Garde les états actuels
            var l_bStayBusy = false;

            // Retour du menu principal ?
            if (p_npParameters.ContainsKey("SelectedMainMenu"))
            {
                // Choix du menu principal
                l_bStayBusy = true;
                // The menu value gets "Page" appended to form the page name.
                var l_strMenu = p_npParameters.GetValue<string>("SelectedMainMenu") + "Page";
                await NavigationService.NavigateAsync(l_strMenu);
            }

            // Paramètre modifié
            if (p_npParameters.ContainsKey("SettingsEdited"))
            {
                RaisePoleDetailCommandsCanExecuteChanged();
            }

            // Mise à jour du package
            if (p_npParameters.ContainsKey("SetEditedPackage"))
            {
                // Mise à jour du package
                var l_pdEdited = p_npParameters.GetValue<PackageDescription>("SetEditedPackage");
                await LoadPackageAsync(l_pdEdited);
            }

            // Package supprimé ?
            if (p_npParameters.ContainsKey("PackagesDeleted"))
            {
                // On doit se déconnecter
                if (CurrentPackage == null)
                {
                    // déconnecte
                    await LoadPackageAsync(null);
                }
            }

            // Package mis à jour ?
            if (p_npParameters.ContainsKey("PackagesUpdated") && CurrentPackage != null)
            {
                // Recharge le package
                await LoadPackageAsync(CurrentPackage.Description);
            }

            // Retour d'une edition de l'inspection du sol ?
            if (p_npParameters.ContainsKey("EditedGroundMeasurement"))
            {
                // Récupèration du rapport d'inspection modifiée
                var l_imEdited = p_npParameters.GetValue<BaseInspection>("EditedGroundMeasurement");

                // Problème de rapport modifié ?
                if(l_imEdited != null && m_cpSelected != null)
                {
                    // Mise à jour du pin correspondant
                    var l_cpToUpdate = FindPin(l_imEdited.Owner.ID);
                    UpdatePinIcon(l_cpToUpdate); 
                }

                // Mise à jour des détails du pied sélectionné
                RaiseSelectedItemDetailChanged();

                // Mise à jour de l'état d'occupation
                MainThread.BeginInvokeOnMainThread
                (
                    () =>
                    {
                        IsBusy = false;
                    }
                );
            }

            // Retour d'une recherche de code-barre ?
            if (p_npParameters.ContainsKey("BarecodeScannerResult"))
            {
                l_bStayBusy = await FindBarcodeAsync(p_npParameters.GetValue<string>("BarecodeScannerResult"));
            }

            #region Mise à jour de l'état d'occupation
            // Doiton sortir de l'état d'occupation ?
            if (l_bStayBusy == false)
            {
                IsBusy = false;
            }
            #endregion
        }
    }
}
