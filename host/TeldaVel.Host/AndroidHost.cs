// Programme hôte de TeldaVel : tient la place de la tête Android et de sa plateforme (voir README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeldaVel.Host
{
    /// <summary>
    /// Hôte de l'application : fait la part de la tête Android et de sa plateforme, et rien de plus.
    /// Il prépare Xamarin.Forms et les Essentials, crée l'application sur un thread principal,
    /// active les éléments affichés, crée leurs renderers exportés, montre les alertes et la page
    /// affichée, et joue les gestes de l'utilisateur (toucher une commande liée, saisir une valeur
    /// liée, choisir un élément d'une liste, toucher un marqueur, retour système).
    /// </summary>
    public class AndroidHost
    {
        #region Membres

        private const BindingFlags c_bfAll = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Sortie des textes affichés
        /// </summary>
        private readonly TextWriter m_twOutput;

        /// <summary>
        /// Renderers exportés : type d'élément -> type de renderer
        /// </summary>
        private readonly Dictionary<Type, Type> m_dicRendererTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// Réponses préparées aux alertes à deux boutons
        /// </summary>
        private readonly Queue<bool> m_qbAnswers = new Queue<bool>();

        /// <summary>
        /// Alerte en attente d'une réponse
        /// </summary>
        private AlertArguments m_aaPending;

        #endregion

        #region Propriétés

        /// <summary>
        /// Obtient le thread principal
        /// </summary>
        public MainThreadContext Main { get; } = new MainThreadContext();

        /// <summary>
        /// Obtient le dossier des données de l'appareil
        /// </summary>
        public string DataFolder { get; }

        /// <summary>
        /// Obtient le dossier de l'appareil photo (les images qu'il « prend »)
        /// </summary>
        public string CameraFolder => Path.Combine(DataFolder, "Camera");

        /// <summary>
        /// Obtient le dossier de la galerie
        /// </summary>
        public string GalleryFolder => Path.Combine(DataFolder, "Gallery");

        /// <summary>
        /// Obtient l'application
        /// </summary>
        public Application App { get; private set; }

        /// <summary>
        /// Obtient les renderers créés, par élément
        /// </summary>
        public Dictionary<Element, object> Renderers { get; } = new Dictionary<Element, object>();

        /// <summary>
        /// Obtient les alertes affichées (titre et message)
        /// </summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>
        /// Obtient les exceptions non gérées du thread principal
        /// </summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>
        /// Indique si une alerte attend une réponse
        /// </summary>
        public bool HasPendingAlert => m_aaPending != null;

        #endregion

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="p_strDataFolder">Dossier des données de l'appareil</param>
        /// <param name="p_twOutput">Sortie des textes affichés</param>
        public AndroidHost(string p_strDataFolder, TextWriter p_twOutput)
        {
            DataFolder = Path.GetFullPath(p_strDataFolder);
            m_twOutput = p_twOutput;
            Main.UnhandledException += (p_objSender, p_exError) =>
            {
                Errors.Add(p_exError);
                m_twOutput.WriteLine("[erreur] " + p_exError);
            };
        }

        #region Démarrage

        /// <summary>
        /// Prépare la plateforme et crée l'application sur le thread principal
        /// </summary>
        /// <param name="p_fCreateApp">Création de l'application</param>
        public void Start(Func<Application> p_fCreateApp)
        {
            Directory.CreateDirectory(CameraFolder);
            Directory.CreateDirectory(GalleryFolder);

            // Dossiers privés de l'application (profil et données locales) dans l'appareil
            Environment.SetEnvironmentVariable("HOME", DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataFolder, ".local", "share"));
            // Un téléphone a toujours ce dossier ; absent, GetFolderPath(LocalApplicationData) rend ""
            Directory.CreateDirectory(Path.Combine(DataFolder, ".local", "share"));

            Main.Invoke(() =>
            {
                // Appareil : préférences, thread principal, stockage, appareil photo
                Xamarin.Essentials.Platform.Init(DataFolder);
                global::Android.OS.Environment.ExternalStorageRootPath = Path.Combine(DataFolder, "sdcard");
                Plugin.Media.CrossMedia.CameraFolderPath = CameraFolder;
                Plugin.Media.CrossMedia.GalleryFolderPath = GalleryFolder;
                ZXing.Net.Mobile.Forms.ZXingScannerView.CameraFolderPath = CameraFolder;

                // Plateforme Xamarin.Forms
                Device.PlatformServices = new HostPlatformServices(Main);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HostPlatformServices>();
                RegisterRenderers();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p_pSender, p_aaArgs) => ShowAlert(p_aaArgs));

                // Application
                App = p_fCreateApp();
                App.DescendantAdded += (p_objSender, p_eeArgs) => Attach(p_eeArgs.Element);
                App.PropertyChanged += (p_objSender, p_pceArgs) =>
                {
                    if (p_pceArgs.PropertyName == nameof(Application.MainPage))
                    {
                        Attach(App.MainPage);
                    }
                };
                Attach(App.MainPage);
            });
        }

        /// <summary>
        /// Relève les renderers exportés par les assemblies chargées
        /// </summary>
        private void RegisterRenderers()
        {
            // Les assemblies de renderers référencées sont chargées
            foreach (var l_asmAssembly in AppDomain.CurrentDomain.GetAssemblies().Append(typeof(WELRINEX.CustomMap.Android.CustomMapRenderer).Assembly).Distinct())
            {
                foreach (var l_eraExport in l_asmAssembly.GetCustomAttributes<ExportRendererAttribute>())
                {
                    m_dicRendererTypes[l_eraExport.Handler] = l_eraExport.Target;
                }
            }
        }

        /// <summary>
        /// Active un élément (et ses descendants) ajouté à l'affichage et crée son renderer
        /// </summary>
        /// <param name="p_eElement">Élément affiché</param>
        private void Attach(Element p_eElement)
        {
            if (p_eElement == null)
            {
                return;
            }

            foreach (var l_eElement in Descendants(p_eElement, false))
            {
                // Sans plateforme active, DisplayAlert n'est jamais envoyé
                if (l_eElement is VisualElement l_veVisual)
                {
                    l_veVisual.IsPlatformEnabled = true;
                }

                // Renderer exporté pour ce type ?
                if (Renderers.ContainsKey(l_eElement))
                {
                    continue;
                }
                for (var l_tType = l_eElement.GetType(); l_tType != null; l_tType = l_tType.BaseType)
                {
                    if (m_dicRendererTypes.TryGetValue(l_tType, out var l_tRenderer))
                    {
                        var l_objRenderer = Activator.CreateInstance(l_tRenderer, global::Android.App.Application.Context);
                        Renderers[l_eElement] = l_objRenderer;
                        l_tRenderer.GetMethod("SetElement").Invoke(l_objRenderer, new object[] { l_eElement });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Arrête l'hôte : il ne reçoit plus les alertes
        /// </summary>
        public void Stop()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        #endregion

        #region Alertes

        /// <summary>
        /// Ajoute une réponse préparée pour la prochaine alerte à deux boutons
        /// </summary>
        public void AnswerNextAlert(bool p_bAccept)
        {
            m_qbAnswers.Enqueue(p_bAccept);
        }

        /// <summary>
        /// Répond à l'alerte en attente
        /// </summary>
        /// <param name="p_strAnswer">Réponse (o, oui, y, yes, ok, 1 : accepter)</param>
        public void AnswerAlert(string p_strAnswer)
        {
            var l_aaPending = m_aaPending;
            m_aaPending = null;
            var l_bAccept = new[] { "o", "oui", "y", "yes", "ok", "1" }.Contains((p_strAnswer ?? string.Empty).Trim().ToLowerInvariant());
            Main.Invoke(() => l_aaPending?.SetResult(l_bAccept));
        }

        /// <summary>
        /// Affiche une alerte et prend sa réponse
        /// </summary>
        private void ShowAlert(AlertArguments p_aaArgs)
        {
            Alerts.Add(p_aaArgs.Title + ": " + p_aaArgs.Message);
            m_twOutput.WriteLine("[alerte] {0}: {1} [{2}]", p_aaArgs.Title, p_aaArgs.Message,
                string.Join(" / ", new[] { p_aaArgs.Accept, p_aaArgs.Cancel }.Where((X) => X != null)));

            // Un seul bouton : l'utilisateur le touche
            if (p_aaArgs.Accept == null)
            {
                p_aaArgs.SetResult(false);
                return;
            }

            // Réponse préparée ?
            if (m_qbAnswers.Count > 0)
            {
                p_aaArgs.SetResult(m_qbAnswers.Dequeue());
                return;
            }

            m_twOutput.WriteLine("  (o = {0}, n = {1})", p_aaArgs.Accept, p_aaArgs.Cancel);
            m_aaPending = p_aaArgs;
        }

        #endregion

        #region Page affichée

        /// <summary>
        /// Obtient la page affichée
        /// </summary>
        public Page CurrentPage => Main.Invoke(() => GetShownPage(App?.MainPage));

        /// <summary>
        /// Obtient le view model de la page affichée
        /// </summary>
        public object CurrentViewModel => Main.Invoke(() => CurrentPage?.BindingContext);

        /// <summary>
        /// Recherche la page affichée dans une page
        /// </summary>
        private static Page GetShownPage(Page p_pPage)
        {
            switch (p_pPage)
            {
                case NavigationPage l_npNavigation:
                    return GetShownPage(l_npNavigation.CurrentPage);
                default:
                    return p_pPage;
            }
        }

        /// <summary>
        /// Décrit la page affichée : titre et textes
        /// </summary>
        public string DescribeCurrentPage()
        {
            return Main.Invoke(() =>
            {
                var l_pPage = CurrentPage;
                var l_sbText = new StringBuilder();
                l_sbText.AppendLine("=== " + l_pPage?.GetType().Name + " : " + l_pPage?.Title);
                foreach (var l_pShown in l_pPage is TabbedPage l_tpTabbed ? Enumerable.Prepend(l_tpTabbed.Children, l_tpTabbed) : new[] { l_pPage })
                {
                    // Onglets : leur titre, puis leur contenu
                    if (l_pShown != l_pPage)
                    {
                        l_sbText.AppendLine("  [onglet] " + l_pShown.Title);
                    }
                    Describe(l_pShown, l_sbText, "  ");
                }
                return l_sbText.ToString();
            });
        }

        /// <summary>
        /// Écrit la page affichée
        /// </summary>
        public void PrintCurrentPage()
        {
            m_twOutput.Write(DescribeCurrentPage());
        }

        /// <summary>
        /// Décrit un élément et ses enfants visibles
        /// </summary>
        private void Describe(Element p_eElement, StringBuilder p_sbText, string p_strIndent)
        {
            if (p_eElement is VisualElement l_veVisual && !l_veVisual.IsVisible)
            {
                return;
            }

            string l_strLine = null;
            switch (p_eElement)
            {
                case Label l_lLabel:
                    l_strLine = l_lLabel.Text ?? l_lLabel.FormattedText?.ToString();
                    break;
                case Entry l_eEntry:
                    l_strLine = "[saisie " + GetBindingPath(l_eEntry, Entry.TextProperty) + "] " + (l_eEntry.IsPassword ? new string('*', l_eEntry.Text?.Length ?? 0) : l_eEntry.Text);
                    break;
                case Editor l_edEditor:
                    l_strLine = "[texte " + GetBindingPath(l_edEditor, Editor.TextProperty) + "] " + l_edEditor.Text;
                    break;
                case Button l_bButton:
                    l_strLine = "[bouton " + GetBindingPath(l_bButton, Button.CommandProperty) + (l_bButton.IsEnabled ? "] " : " inactif] ") + l_bButton.Text;
                    break;
                case ImageButton l_ibButton:
                    l_strLine = "[bouton " + GetBindingPath(l_ibButton, ImageButton.CommandProperty) + (l_ibButton.IsEnabled ? "]" : " inactif]");
                    break;
                case CheckBox l_cbCheck:
                    l_strLine = "[case " + GetBindingPath(l_cbCheck, CheckBox.IsCheckedProperty) + "] " + (l_cbCheck.IsChecked ? "x" : " ");
                    break;
                case Picker l_pkPicker:
                    l_strLine = "[choix " + GetBindingPath(l_pkPicker, Picker.SelectedIndexProperty) + GetBindingPath(l_pkPicker, Picker.SelectedItemProperty) + "] " + l_pkPicker.SelectedItem;
                    break;
                case Switch l_swSwitch:
                    l_strLine = "[interrupteur " + GetBindingPath(l_swSwitch, Switch.IsToggledProperty) + "] " + (l_swSwitch.IsToggled ? "oui" : "non");
                    break;
                case Image l_imgImage when GetBinding(l_imgImage, Image.SourceProperty) != null:
                    // Image liée à une propriété, ou à l'élément de liste lui-même (chemin d'un fichier)
                    var l_strImagePath = GetBindingPath(l_imgImage, Image.SourceProperty).Trim('.');
                    var l_objImage = l_strImagePath == string.Empty ? l_imgImage.BindingContext as string : l_imgImage.BindingContext?.GetType().GetProperty(l_strImagePath)?.GetValue(l_imgImage.BindingContext);
                    l_strLine = l_objImage == null ? null : "[image " + l_strImagePath + "] " + l_objImage;
                    break;
                case DatePicker l_dpDate:
                    l_strLine = "[date] " + l_dpDate.Date.ToString("d", CultureInfo.CurrentCulture);
                    break;
            }

            if (!string.IsNullOrEmpty(l_strLine))
            {
                p_sbText.AppendLine(p_strIndent + l_strLine);
            }

            // Cartes : marqueurs montrés par le renderer
            if (Renderers.TryGetValue(p_eElement, out var l_objRenderer) && l_objRenderer is WELRINEX.CustomMap.Android.CustomMapRenderer l_cmrRenderer)
            {
                var l_mMap = (Xamarin.Forms.Maps.Map)p_eElement;
                var l_msRegion = l_mMap.VisibleRegion;
                p_sbText.AppendLine(p_strIndent + "[carte] centre " + (l_msRegion == null ? "-" : string.Format(CultureInfo.InvariantCulture, "{0:0.00000}, {1:0.00000} rayon {2:0} m", l_msRegion.Center.Latitude, l_msRegion.Center.Longitude, l_msRegion.Radius.Meters)));
                foreach (var l_mMarker in GetMarkers(l_cmrRenderer))
                {
                    // Icône du pin du marqueur
                    var l_strIcon = l_mMap.Pins.OfType<WELRINEX.CustomMap.CustomPin>().FirstOrDefault((X) => l_cmrRenderer.GetMarkerForPin(X) == l_mMarker)?.IconName;
                    p_sbText.AppendLine(p_strIndent + string.Format(CultureInfo.InvariantCulture, "  [marqueur] {0} @ {1:0.00000}, {2:0.00000} ({3})", l_mMarker.Title, l_mMarker.Position.Latitude, l_mMarker.Position.Longitude, l_strIcon));
                }
            }

            // Listes : un élément par ligne
            if (p_eElement is ItemsView<Cell> || p_eElement is ItemsView)
            {
                var l_nIndex = 0;
                foreach (var l_eItem in RealizeItems(p_eElement))
                {
                    var l_sbItem = new StringBuilder();
                    Describe(l_eItem, l_sbItem, string.Empty);
                    p_sbText.AppendLine(p_strIndent + "#" + l_nIndex++ + " " + l_sbItem.ToString().Trim().Replace(Environment.NewLine, " | "));
                }
                return;
            }

            foreach (var l_eChild in Children(p_eElement))
            {
                if (l_eChild is Page == false || p_eElement is TabbedPage == false)
                {
                    Describe(l_eChild, p_sbText, p_strIndent + (p_eElement is Page ? string.Empty : " "));
                }
            }
        }

        /// <summary>
        /// Obtient les marqueurs qu'un renderer de carte montre
        /// </summary>
        public IEnumerable<global::Android.Gms.Maps.Model.Marker> GetMarkers(WELRINEX.CustomMap.Android.CustomMapRenderer p_cmrRenderer)
        {
            return p_cmrRenderer.NativeMap?.Markers ?? Enumerable.Empty<global::Android.Gms.Maps.Model.Marker>();
        }

        #endregion

        #region Gestes de l'utilisateur

        /// <summary>
        /// Touche la vue dont la commande est liée au chemin donné
        /// </summary>
        /// <param name="p_strPath">Chemin de la liaison de la commande (ex. MainMenuCommand)</param>
        /// <param name="p_nItemIndex">Index de l'élément de liste qui porte la vue, sinon null</param>
        public void Tap(string p_strPath, int? p_nItemIndex = null)
        {
            Main.Invoke(() =>
            {
                var (l_boView, l_bpProperty) = FindBound(p_strPath, p_nItemIndex, (X) => X.PropertyName == "Command");
                var l_icCommand = (ICommand)l_boView.GetValue(l_bpProperty);
                var l_objParameter = l_boView.GetType().GetProperty("CommandParameter")?.GetValue(l_boView);
                if (l_icCommand == null || !l_icCommand.CanExecute(l_objParameter) || (l_boView is VisualElement l_veView && !l_veView.IsEnabled))
                {
                    throw new InvalidOperationException("Commande inactive : " + p_strPath);
                }
                l_icCommand.Execute(l_objParameter);
            });
        }

        /// <summary>
        /// Saisit une valeur dans la vue liée au chemin donné
        /// </summary>
        public void Set(string p_strPath, object p_objValue, int? p_nItemIndex = null)
        {
            Main.Invoke(() =>
            {
                var (l_boView, l_bpProperty) = FindBound(p_strPath, p_nItemIndex, (X) => X.PropertyName != "Command");
                var l_objValue = p_objValue is string l_strValue && l_bpProperty.ReturnType != typeof(string) && l_bpProperty.ReturnType != typeof(object)
                    ? Convert.ChangeType(l_strValue, Nullable.GetUnderlyingType(l_bpProperty.ReturnType) ?? l_bpProperty.ReturnType, CultureInfo.InvariantCulture)
                    : p_objValue;
                l_boView.SetValue(l_bpProperty, l_objValue);
            });
        }

        /// <summary>
        /// Choisit un élément de la liste dont l'élément sélectionné est lié au chemin donné
        /// </summary>
        public void Select(string p_strPath, int p_nIndex)
        {
            Main.Invoke(() =>
            {
                var (l_boView, l_bpProperty) = FindBound(p_strPath, null, (X) => X.PropertyName == "SelectedItem");
                var l_objItem = GetItems(l_boView).Cast<object>().ElementAt(p_nIndex);
                l_boView.SetValue(l_bpProperty, l_objItem);
            });
        }

        /// <summary>
        /// Retour système : l'utilisateur quitte la page affichée
        /// </summary>
        public void Back()
        {
            Main.Invoke(() =>
            {
                var l_npNavigation = App.MainPage as NavigationPage;
                _ = l_npNavigation.PopAsync();
            });
        }

        /// <summary>
        /// Touche la vue nommée (x:Name) de la page affichée : ses reconnaissances de toucher réagissent
        /// </summary>
        public void Touch(string p_strName)
        {
            Main.Invoke(() =>
            {
                var l_vView = CurrentPage.FindByName<View>(p_strName);
                foreach (var l_tgrTap in l_vView.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", c_bfAll).Invoke(l_tgrTap, new object[] { l_vView });
                }
            });
        }

        /// <summary>
        /// Obtient le renderer de la carte de la page affichée
        /// </summary>
        private WELRINEX.CustomMap.Android.CustomMapRenderer CurrentMapRenderer =>
            Renderers.Where((X) => X.Key is Page == false && Descendants(CurrentPage, true).Contains(X.Key))
                     .Select((X) => X.Value).OfType<WELRINEX.CustomMap.Android.CustomMapRenderer>().First();

        /// <summary>
        /// Touche le marqueur de la carte affichée dont le titre est donné
        /// </summary>
        public void TapMarker(string p_strTitle)
        {
            Main.Invoke(() =>
            {
                var l_cmrRenderer = CurrentMapRenderer;
                var l_mMarker = GetMarkers(l_cmrRenderer).First((X) => X.Title == p_strTitle);
                l_cmrRenderer.NativeMap.ClickMarker(l_mMarker);
            });
        }

        /// <summary>
        /// Déplace (sans zoomer) la carte affichée sur le centre donné, comme le doigt de l'utilisateur
        /// </summary>
        public void MoveMap(double p_dLatitude, double p_dLongitude)
        {
            Main.Invoke(() =>
            {
                var l_cmrRenderer = CurrentMapRenderer;
                var l_msRegion = l_cmrRenderer.Element.VisibleRegion;
                l_cmrRenderer.MoveCameraByUser(new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(p_dLatitude, p_dLongitude), l_msRegion.LatitudeDegrees, l_msRegion.LongitudeDegrees));
            });
        }

        /// <summary>
        /// Attend que le thread principal soit inactif
        /// </summary>
        /// <param name="p_nQuietMilliseconds">Durée sans activité</param>
        /// <param name="p_nTimeoutMilliseconds">Attente maximale</param>
        public void WaitIdle(int p_nQuietMilliseconds = 300, int p_nTimeoutMilliseconds = 10000)
        {
            var l_dtEnd = DateTime.UtcNow.AddMilliseconds(p_nTimeoutMilliseconds);
            while (!Main.IsIdleFor(TimeSpan.FromMilliseconds(p_nQuietMilliseconds)) && DateTime.UtcNow < l_dtEnd)
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Attend qu'une condition, évaluée sur le thread principal, soit vraie
        /// </summary>
        /// <returns>True si la condition est vraie avant la fin de l'attente</returns>
        public bool WaitUntil(Func<bool> p_fCondition, int p_nTimeoutMilliseconds = 30000)
        {
            var l_dtEnd = DateTime.UtcNow.AddMilliseconds(p_nTimeoutMilliseconds);
            while (DateTime.UtcNow < l_dtEnd)
            {
                if (Main.Invoke(p_fCondition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Exécute une ligne de commande de l'utilisateur
        /// </summary>
        /// <param name="p_strLine">Ligne (show, tap, set, select, marker, move, touch, back)</param>
        public void Execute(string p_strLine)
        {
            var l_arstrWords = p_strLine.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (l_arstrWords.Length == 0)
            {
                return;
            }

            int? l_nIndex = l_arstrWords.Length > 2 && int.TryParse(l_arstrWords[2], out var l_nValue) ? l_nValue : (int?)null;
            switch (l_arstrWords[0])
            {
                case "tap":
                    Tap(l_arstrWords[1], l_nIndex);
                    break;
                case "set":
                    Set(l_arstrWords[1], l_arstrWords.Length > 2 ? l_arstrWords[2] : string.Empty);
                    break;
                case "check":
                    Set("IsChecked", "True", int.Parse(l_arstrWords[1], CultureInfo.InvariantCulture));
                    break;
                case "select":
                    Select(l_arstrWords[1], l_nIndex ?? 0);
                    break;
                case "marker":
                    TapMarker(p_strLine.Trim().Substring("marker".Length).Trim());
                    break;
                case "touch":
                    Touch(l_arstrWords[1]);
                    break;
                case "move":
                    var l_ardCenter = p_strLine.Trim().Substring("move".Length).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select((X) => double.Parse(X, CultureInfo.InvariantCulture)).ToArray();
                    MoveMap(l_ardCenter[0], l_ardCenter[1]);
                    break;
                case "back":
                    Back();
                    break;
                case "show":
                    break;
                default:
                    m_twOutput.WriteLine("Commandes : show | tap <Commande> [index] | set <Propriété> <valeur> | check <index> | select <Propriété> <index> | marker <titre> | move <lat> <lon> | touch <nom> | back");
                    break;
            }
        }

        #endregion

        #region Recherche des vues liées

        /// <summary>
        /// Recherche la vue (et sa propriété) liée à un chemin dans la page affichée
        /// </summary>
        private (BindableObject, BindableProperty) FindBound(string p_strPath, int? p_nItemIndex, Func<BindableProperty, bool> p_fProperty)
        {
            var l_arElements = p_nItemIndex.HasValue
                ? Descendants(CurrentPage, true).SelectMany((X) => X is ItemsView<Cell> || X is ItemsView ? RealizeItems(X).Skip(p_nItemIndex.Value).Take(1) : Enumerable.Empty<Element>()).SelectMany((X) => Descendants(X, true))
                : Descendants(CurrentPage, true);

            foreach (var l_boView in l_arElements.SelectMany((X) => X is View l_vView ? Enumerable.Prepend(l_vView.GestureRecognizers.Cast<BindableObject>(), X) : new BindableObject[] { X }))
            {
                foreach (var l_bpProperty in GetBoundProperties(l_boView).Where(p_fProperty))
                {
                    var l_strPath = GetBindingPath(l_boView, l_bpProperty);
                    if (l_strPath == p_strPath || l_strPath.EndsWith("." + p_strPath, StringComparison.Ordinal))
                    {
                        return (l_boView, l_bpProperty);
                    }
                }
            }
            throw new InvalidOperationException("Aucune vue liée à " + p_strPath + " sur " + CurrentPage?.GetType().Name);
        }

        /// <summary>
        /// Obtient un élément et ses descendants logiques
        /// </summary>
        /// <param name="p_eRoot">Racine</param>
        /// <param name="p_bShownOnly">Uniquement la page affichée (pas les pages en dessous)</param>
        private static IEnumerable<Element> Descendants(Element p_eRoot, bool p_bShownOnly)
        {
            if (p_eRoot == null)
            {
                yield break;
            }

            yield return p_eRoot;
            var l_arChildren = Children(p_eRoot);
            if (p_bShownOnly && p_eRoot is NavigationPage l_npNavigation)
            {
                l_arChildren = new[] { l_npNavigation.CurrentPage };
            }
            foreach (var l_eChild in l_arChildren.ToList())
            {
                foreach (var l_eDescendant in Descendants(l_eChild, p_bShownOnly))
                {
                    yield return l_eDescendant;
                }
            }
        }

        /// <summary>
        /// Obtient les enfants logiques d'un élément, et la barre de titre d'une page
        /// </summary>
        private static IEnumerable<Element> Children(Element p_eElement)
        {
            IEnumerable<Element> l_arChildren = ((IElementController)p_eElement).LogicalChildren;
            return p_eElement is Page && NavigationPage.GetTitleView(p_eElement) is View l_vTitle ? Enumerable.Prepend(l_arChildren, l_vTitle) : l_arChildren;
        }

        /// <summary>
        /// Obtient les éléments d'une liste
        /// </summary>
        private static IEnumerable GetItems(BindableObject p_boList)
        {
            return (p_boList.GetType().GetProperty("ItemsSource").GetValue(p_boList) as IEnumerable) ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Crée les vues des éléments d'une liste à partir de son modèle, comme la plateforme
        /// </summary>
        private static IEnumerable<Element> RealizeItems(Element p_eList)
        {
            var l_dtTemplate = (DataTemplate)p_eList.GetType().GetProperty("ItemTemplate").GetValue(p_eList);
            if (l_dtTemplate == null)
            {
                yield break;
            }

            foreach (var l_objItem in GetItems(p_eList).Cast<object>().ToList())
            {
                var l_dtSelected = l_dtTemplate is DataTemplateSelector l_dtsSelector ? l_dtsSelector.SelectTemplate(l_objItem, p_eList) : l_dtTemplate;
                var l_eContent = (Element)l_dtSelected.CreateContent();
                l_eContent.Parent = p_eList;
                l_eContent.BindingContext = l_objItem;
                yield return l_eContent is ViewCell l_vcCell ? l_vcCell.View : l_eContent;
            }
        }

        /// <summary>
        /// Obtient les propriétés liées d'un objet
        /// </summary>
        private static IEnumerable<BindableProperty> GetBoundProperties(BindableObject p_boView)
        {
            var l_dicProperties = (IDictionary)typeof(BindableObject).GetField("_properties", c_bfAll).GetValue(p_boView);
            return l_dicProperties.Keys.Cast<BindableProperty>().Where((X) => GetBinding(p_boView, X) != null).ToList();
        }

        /// <summary>
        /// Obtient la liaison d'une propriété
        /// </summary>
        private static BindingBase GetBinding(BindableObject p_boView, BindableProperty p_bpProperty)
        {
            var l_objContext = typeof(BindableObject).GetMethod("GetContext", c_bfAll).Invoke(p_boView, new object[] { p_bpProperty });
            return (BindingBase)l_objContext?.GetType().GetField("Binding", c_bfAll).GetValue(l_objContext);
        }

        /// <summary>
        /// Obtient le chemin de la liaison d'une propriété (liaison compilée ou non)
        /// </summary>
        public static string GetBindingPath(BindableObject p_boView, BindableProperty p_bpProperty)
        {
            switch (GetBinding(p_boView, p_bpProperty))
            {
                case Binding l_bBinding:
                    return l_bBinding.Path;
                case BindingBase l_bbTyped:
                    var l_arobjHandlers = (Array)l_bbTyped.GetType().GetField("_handlers", c_bfAll)?.GetValue(l_bbTyped);
                    return string.Join(".", l_arobjHandlers?.Cast<object>().Select((X) => (string)X.GetType().GetProperty("PropertyName", c_bfAll).GetValue(X)) ?? Enumerable.Empty<string>());
                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}
