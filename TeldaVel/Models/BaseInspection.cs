using System;
using SQLite;

namespace TeldaVel.Models
{
    /// <summary>
    /// Base for inspections attached to a pole. Owner is not saved and must be set again through
    /// Initialize after loading.
    /// </summary>
    public class BaseInspection : BaseGuid, IComparable<BaseInspection>
    {
        #region Constructors
        #endregion

        #region Events
        #endregion

        #region Constants
        #endregion

        #region Properties

        /// <summary>
        /// Identifiant du pylône dépendant
        /// </summary>
        public Guid PoleID { get; set; }

        /// <summary>
        /// Pylône dépendant
        /// </summary>
        [Ignore]
        public Pole Owner { get; protected set; }

        /// <summary>
        /// Date et l'heure de la création de la mesure au sol
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Inspecteur
        /// </summary>
        public int InspectorID { get; set; }

        /// <summary>
        /// Dit si l'inspection est considérée comme ancienne
        /// </summary>
        [Ignore]
        internal bool IsOld => (DateTime.Now - CreationTime).TotalDays > 180;

        /// <summary>
        /// Remarques cliente
        /// </summary>
        [MaxLength(255)]
        public string Remarks { get; set; }

        /// <summary>
        /// Remarques internes
        /// </summary>
        [MaxLength(255)]
        public string InternalRemarks { get; set; }
        #endregion

        #region Object management
        #endregion

        #region Public methods

        /// <summary>
        /// Initialize l'objet après le déserialisation
        /// </summary>
        public virtual void Initialize(Pole p_pOwner) => Owner = p_pOwner;

        /// <summary>
        /// Sorts by creation time, oldest first. It throws if the other inspection is null.
        /// </summary>
        public int CompareTo(BaseInspection p_biOther) => CreationTime.CompareTo(p_biOther.CreationTime);

        #endregion

        #region Private and protected methods
        #endregion
    }
}
