using System;
using SQLite;

namespace TeldaVel.Models
{
    /// <summary>
    /// A stand-alone table keyed by an integer. BaseInspection.InspectorID refers to these IDs.
    /// </summary>
    [Table("Inspectors")]
    public class Inspector
    {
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
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Nom de l'inspecteur
        /// </summary>
        [MaxLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// Dit si l'inspecteur est affiché dans la sélection pour l'utilisateurs standard
        /// </summary>
        public bool? IsExternalVisible { get; set; }
        #endregion

        #region Object management

        #endregion

        #region Public methods

        /// <summary>
        /// Shows the name in selection lists; an unnamed inspector shows as null.
        /// </summary>
        public override string ToString() => Name;

        #endregion

        #region Private and protected methods

        #endregion
    }
}
