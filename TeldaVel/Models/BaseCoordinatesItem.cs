using System.Drawing;
using SQLite;

namespace TeldaVel.Models
{
    /// <summary>
    /// Adds a height and an accuracy. The height is used in the WGS84 conversion instead of the
    /// default altitude.
    /// </summary>
    public abstract class BaseCoordinatesItem : Base2DCoordinatesItem
    {
        #region Constructors

        #endregion

        #region Events

        #endregion

        #region Constants

        #endregion

        #region Properties

        /// <summary>
        /// Coordonnées sur l'axe Z
        /// </summary>
        public float? CoordinateZ { get; set; }

        /// <summary>
        /// Précision des coordonnées (en m)
        /// </summary>
        public float? CoordinatesAccuracy { get; set; }

        #endregion

        #region Object management

        #endregion

        #region Public methods

        #endregion

        #region Private and protected methods

        /// <summary>
        /// Calcul interne des coordonnées WGS84
        /// </summary>
        /// <returns>PointF</returns>
        protected override PointF InternalGetWGS84Coordinates() => GetWGS84Coordinates(CoordinateX.Value, CoordinateY.Value, CoordinateZ);

        #endregion
    }
}
