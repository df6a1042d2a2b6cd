using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Internals;

namespace TeldaVel.Models
{
    /// <summary>
    /// Reference items of (ID, Name), grouped into static lists by kind.
    /// </summary>
    public class IDName
    {
        #region Nested types

        /// <summary>
        /// Liste des digicodes
        /// </summary>
        public enum Lists
        {
            AccessTypes,
            Cities,
            PrecautionTypes,
            GroundingStates,
            GroundMeasurementTypes,
            InspectionKinds,
            Managers,
            PoleFunctions,
            PoleTypes,
            Providers,
            SpanTypes,
            SupportTypes,
        }

        #endregion

        #region Constructors

        #endregion

        #region Events

        #endregion

        #region Constants

        #endregion

        #region Properties

        /// <summary>
        /// Identifiant unique
        /// </summary>
        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Objet propritaire
        /// </summary>
        public Lists? Owner { get; private set; }

        #endregion

        #region Object management
        /// <summary>
        /// This static, shared registry has no locking, so lists must be loaded before any lookups.
        /// </summary>
        static Dictionary<Lists, IReadOnlyList<IDName>> m_dicItems = new Dictionary<Lists, IReadOnlyList<IDName>>();
        #endregion

        #region Public methods

        public override string ToString() => Name;

        /// <summary>
        /// Ajoute une liste d'items désignés par leur digicode
        /// </summary>
        /// <param name="p_arinItems"></param>
        /// <param name="p_lList"></param>
        public static void AddItemsList(IReadOnlyList<IDName> p_arinItems, Lists p_lList)
        {
            // Dictionary.Add throws if the list is registered twice, so ClearLists must be called
            // before reloading.
            m_dicItems.Add(p_lList, p_arinItems);
            p_arinItems.ForEach(X => { X.Owner = p_lList; });
        }

        /// <summary>
        /// Fournit la liste des items désignés par leur digicode
        /// </summary>
        /// <param name="p_lList"></param>
        /// <returns></returns>
        public static IReadOnlyList<IDName> GetList(Lists p_lList)
        {
            if (!m_dicItems.ContainsKey(p_lList))
                return null;

            return m_dicItems[p_lList];
        }

        /// <summary>
        /// Fournit l'item à partir de son ID numérique
        /// </summary>
        /// <param name="p_lList"></param>
        /// <param name="p_nID"></param>
        /// <returns></returns>
        public static IDName GetItem(Lists p_lList, int? p_nID)
        {
            if (p_nID == null)
                return null;

            IReadOnlyList<IDName> arinList = GetList(p_lList);
            if (arinList == null)
                return null;

            // Returns null for an unknown ID, just as it does for a null ID or an unloaded list.
            return arinList.FirstOrDefault(X => X.ID == p_nID);
        }

        public static int GetDefaultID(Lists p_lList)
        {
            // Falls back to 1 when the list is missing or empty; otherwise it returns the first
            // item's ID, not the smallest ID.
            const int DefaultID = 1;
            IReadOnlyList<IDName> arinList = GetList(p_lList);
            if (arinList == null)
                return DefaultID;

            if (arinList.Count == 0)
                return DefaultID;

            return arinList.First().ID;
        }

        public static void ClearLists()
        {
            m_dicItems.Clear();
        }

        /// <summary>
        /// Détermine par sa valeur si l'item est contenu
        /// </summary>
        /// <param name="p_strValue"></param>
        /// <returns></returns>
        public bool Matches(string p_strValue) => string.Compare(Name, p_strValue, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0;

        #endregion

        #region Private and protected methods


        #endregion
    }
}
