using System;
using System.IO;
using TeldaVel.Services;
using System.Xml;
using System.Globalization;

namespace TeldaVel.Models
{
    /// <summary>
    /// Description du dossier
    /// </summary>
    public class PackageDescription : IComparable<PackageDescription>
    {
        #region Subclasses
        #endregion

        #region Constructors

        /// <summary>
        /// Reads the package's description XML. If the folder is missing, ID stays null and IsValid
        /// is false.
        /// </summary>
        public PackageDescription(string p_strFolderPath)
        {
            if (!Directory.Exists(p_strFolderPath))
                return;

            PackageFolderPath = p_strFolderPath;

            try
            {
                XmlDocument xdData = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the file are not
                // loaded.
                xdData.XmlResolver = null;
                xdData.Load(FilePath);

                IsNextGeneration = GetNodeBoolValue(xdData, "NextGeneration");
                CreationTime = GetNodeDateTimeValue(xdData, "CreationTime");
                SaveOnServerTime = GetNodeDateTimeValue(xdData, "SaveOnServerTime");
                ManagerName = GetNodeStringValue(xdData, "Manager");
                TensionName = GetNodeStringValue(xdData, "Tension");
                NetworkName = GetNodeStringValue(xdData, "Network");
                CityNames = GetNodeStringValue(xdData, "Cities");
                PostNames = GetNodeStringValue(xdData, "Posts");
                StartNames = GetNodeStringValue(xdData, "Starts");
                Name = GetNodeStringValue(xdData, "Name");

                PolesCount = GetNodeIntValue(xdData, "PolesCount");
                InspectionKindID = GetNodeIntValue(xdData, "InspectionKindID");
                InspectedPolesCount = GetNodeIntValue(xdData, "InspectedPolesCount");
            }
            catch (Exception eError)
            {
                // Any read or parse error is kept here and makes IsValid false. Fields read before
                // the error keep their values.
                ErrorDescription = eError.Message;
                IsNextGeneration = true;
            }

            // Set even after an error, so a faulty package can still be identified by its folder
            // name.
            ID = Path.GetFileName(PackageFolderPath);
        }

        /// <summary>
        /// Fournit une valeur string du champ Node souhaité
        /// </summary>
        /// <param name="p_xdData"></param>
        /// <param name="p_strNodeName"></param>
        /// <returns></returns>
        string GetNodeStringValue(XmlDocument p_xdData, string p_strNodeName)
        {
            XmlNode xnValue = p_xdData.DocumentElement.SelectSingleNode(p_strNodeName);
            if (xnValue == null)
                return null;

            // Each field is a child of the root element and holds its value in a "Value"
            // attribute; a missing node or attribute gives null.
            return xnValue.Attributes["Value"]?.Value;
        }

        /// <summary>
        /// Fournit une valeur int? du champ noé souhaité
        /// </summary>
        /// <param name="p_xdData"></param>
        /// <param name="p_strNodeName"></param>
        /// <returns></returns>
        int? GetNodeIntValue(XmlDocument p_xdData, string p_strNodeName)
        {
            string strRaw = GetNodeStringValue(p_xdData, p_strNodeName);
            if (string.IsNullOrEmpty(strRaw))
                return null;

            // Numbers are parsed with the invariant culture. An unreadable value gives null rather
            // than an error.
            if (int.TryParse(strRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
                return intValue;

            return null;
        }

        /// <summary>
        /// Fournit une valeure bool du champ souhaité
        /// </summary>
        /// <param name="p_xdData"></param>
        /// <param name="p_strNodeName"></param>
        /// <returns></returns>
        bool GetNodeBoolValue(XmlDocument p_xdData, string p_strNodeName)
        {
            string strRaw = GetNodeStringValue(p_xdData, p_strNodeName);
            if (string.IsNullOrEmpty(strRaw))
                return false;

            // Accepts only "True" or "False", ignoring case; anything else gives false.
            if (bool.TryParse(strRaw, out bool boolValue))
                return boolValue;

            return false;
        }

        /// <summary>
        /// Fournit une valeur DateTime du champ souhaité
        /// </summary>
        /// <param name="p_xdData"></param>
        /// <param name="p_strNodeName"></param>
        /// <returns></returns>
        DateTime? GetNodeDateTimeValue(XmlDocument p_xdData, string p_strNodeName)
        {
            string strRaw = GetNodeStringValue(p_xdData, p_strNodeName);
            if (string.IsNullOrEmpty(strRaw))
                return null;

            // Dates without a time zone are taken as local time.
            if (DateTime.TryParse(strRaw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime dtValue))
                return dtValue; 

            return null;
        }

        #endregion

        #region Events

        #endregion

        #region Constants

        /// <summary>
        /// Nom du fichier
        /// </summary>
        public const string FileName = "PackageDescriptions.xml";

        #endregion

        #region Properties

        /// <summary>
        /// Dit si la description est valide
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(ID) && string.IsNullOrEmpty(ErrorDescription);

        /// <summary>
        /// Identifiant du dossier
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Dit si les données sont au format next generation
        /// </summary>
        public bool IsNextGeneration { get; private set; }

        /// <summary>
        /// Date de la création
        /// </summary>
        public DateTime? CreationTime { get; private set; }

        /// <summary>
        /// Date de l'enregistrement sur le serveur
        /// </summary>
        public DateTime? SaveOnServerTime { get; private set; }

        /// <summary>
        /// Nom du manager
        /// </summary>
        public string ManagerName { get; private set; }

        /// <summary>
        /// Nom de la tension
        /// </summary>
        public string TensionName { get; private set; }

        /// <summary>
        /// Nom du réseau
        /// </summary>
        public string NetworkName { get; private set; }

        /// <summary>
        /// Nom ou noms des communes
        /// </summary>
        public string CityNames { get; private set; }

        /// <summary>
        /// Nom ou noms des postes
        /// </summary>
        public string PostNames { get; private set; }

        /// <summary>
        /// Nom ou noms des lignes
        /// </summary>
        public string StartNames { get; private set; }

        /// <summary>
        /// Nom du dossier de mesure (description utilisateur)
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Nombre de pylônes
        /// </summary>
        public int? PolesCount { get; private set; }

        /// <summary>
        /// Nombre de pylônes inspectés
        /// </summary>
        public int? InspectedPolesCount { get; private set; }

        /// <summary>
        /// ID du type d'inspection
        /// </summary>
        public int? InspectionKindID { get; private set; }

        /// <summary>
        /// Retourne true si le type d'inspection du dossier est la mesure de terre
        /// </summary>
        public bool IsGroundMeasurementInspectionKind
        {
            get
            {
                if (InspectionKindID == null)
                    return false;

                // Inspection kind 2 is the ground-measurement kind.
                if (InspectionKindID.Value == 2)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Chemin du fichier de description
        /// </summary>
        public string FilePath => Path.Combine(PackageFolderPath, FileName);

        /// <summary>
        /// Chemin vers le dossier contenant les données
        /// </summary>
        public string PackageFolderPath { get; private set; }

        /// <summary>
        /// Description de l'éventuelle erreur
        /// </summary>
        public string ErrorDescription { get; private set; }

        /// <summary>
        /// Description du dossier
        /// </summary>
        public string Description
        {
            get
            {
                // An error message takes priority over the name, so the list shows why the package
                // failed.
                if (!string.IsNullOrEmpty(ErrorDescription))
                    return ErrorDescription;

                if (!string.IsNullOrEmpty(Name))
                    return Name;

                // Low-voltage ("BT") packages are described by their cities.
                if (TensionName == "BT")
                    return $"{TensionName} : {CityNames}";

                // When there is no line name, or several names separated by '/', the network is
                // shown instead.
                if (string.IsNullOrEmpty(StartNames) || StartNames.Split('/').Length >= 2) // si rien pas pour l'instant ou si plusieurs lignes
                    return $"{NetworkName} : {TensionName}";

                return $"{TensionName} : {PostNames} / {StartNames}";
            }
        }

        /// <summary>
        /// Description du dossier (réduite)
        /// </summary>
        public string SmallDescription
        {
            get
            {
                if (Description == null)
                    return "--";

                // Descriptions of 48 or more characters are cut to 48 characters plus an ellipsis.
                // At exactly 48, the ellipsis is still added.
                if (Description.Length < 48)
                    return Description;

                return Description.Substring(0, 48)+"…";
            }
        }

        /// <summary>
        /// Description détaillée
        /// </summary>
        public string Detail => string.Format("{0} [{1}/{2} - {3}]", ID, InspectedPolesCount, PolesCount, SaveOnServerTime);

        #endregion

        #region Object management

        #endregion

        #region Methods
        #endregion

        #region IComparable Support
        /// <summary>
        /// Alphabetical by description under the current culture; a null description sorts first.
        /// </summary>
        public int CompareTo(PackageDescription p_pdOther) => Description?.CompareTo(p_pdOther.Description) ?? -1;
        #endregion
    }
}
