using System;
using System.Drawing;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using SQLite;
using swisstopo.geodesy.gpsref;

namespace TeldaVel.Models
{
    /// <summary>
    /// Base for items located by two coordinates that may be Swiss (LV03 or LV95) or WGS84; the
    /// system is never stored and is inferred from the value ranges each time.
    /// </summary>
    public abstract class Base2DCoordinatesItem : BaseGuid
    {
        #region Constructors

        #endregion

        #region Events

        #endregion

        #region Constants

        /// <summary>
        /// Valeur de secours pour l'altitude en Suisse (en m)
        /// </summary>
        const double SwitzerlandAvgAltitude = 548.0;

        #endregion

        #region Properties

        /// <summary>
        /// Coordonnées sur l'axe X
        /// </summary>
        public float? CoordinateX { get; set; }

        /// <summary>
        /// Coordonnées sur l'axe Y
        /// </summary>
        public float? CoordinateY { get; set; }

        /// <summary>
        /// Dit si l'élément a des coordonnées
        /// </summary>
        [Ignore]
        public bool HasCoordinates => CoordinateX != null && CoordinateY != null;

        /// <summary>
        /// Données en WGS84 précalculées (pour optimiser)
        /// </summary>
        PointF? m_pfPosition;

        /// <summary>
        /// Données en WGS84
        /// </summary>
        [Ignore]
        public PointF? Position
        {
            get
            {
                // The cached WGS84 point is filled on first read and cleared only by
                // MoveToPosition, so setting CoordinateX or CoordinateY directly leaves the old
                // position in the cache.
                if (m_pfPosition != null)
                    return m_pfPosition.Value;

                if (CoordinateX == null || CoordinateY == null)
                    return null;

                // LV95 values are also passed to GetWGS84Coordinates, which brings them back to
                // LV03 before the conversion.
                if (IsSwissCoordSystem)
                    m_pfPosition = InternalGetWGS84Coordinates();
                else
                    m_pfPosition = new PointF(CoordinateX.Value, CoordinateY.Value);

                return m_pfPosition;
            }
        }

        /// <summary>
        /// Dit si les coordonnées sont en système suisse LV03
        /// </summary>
        [Ignore]
        public bool IsLV03SwissCoordSystem => GetIsLV03SwissCoordSystem(this);

        /// <summary>
        /// Dit si les coordonnées sont en système suisse LV95
        /// </summary>
        [Ignore]
        public bool IsLV95SwissCoordSystem => GetIsLV95SwissCoordSystem(this);

        /// <summary>
        /// Dit si les coordonnées sont en système suisse
        /// </summary>
        [Ignore]
        public bool IsSwissCoordSystem => IsLV03SwissCoordSystem || IsLV95SwissCoordSystem;

        /// <summary>
        /// An item with no coordinates returns false here, as it does for both Swiss tests.
        /// </summary>
        [Ignore]
        public bool IsWGS84CoordSystem => GetIsWGS84CoordSystem(this);

        /// <summary>
        /// Description textuelle
        /// </summary>
        [Ignore]
        public string Description
        {
            get
            {
                // GetDescription is virtual and must not return null, because Trim is called on
                // its result.
                string strFullDescr = GetDescription().Trim();
                if (string.IsNullOrEmpty(strFullDescr))
                    return "--";
                else
                    return strFullDescr;
            }
        }

        /// <summary>
        /// Treats X as latitude and Y as longitude, so it only makes sense for WGS84 items, and it
        /// throws when either coordinate is null.
        /// </summary>
        Location ThisLocation => GetLocation(this);

        #endregion

        #region Object management

        #endregion

        #region Public methods

        /// <summary>
        /// Conversion des coordonnées en WGS84
        /// </summary>
        /// <param name="p_fCoordinateX"></param>
        /// <param name="p_fCoordinateY"></param>
        /// <param name="p_fCoordinateZ"></param>
        /// <returns></returns>
        public static PointF GetWGS84Coordinates(float p_fCoordinateX, float p_fCoordinateY, float? p_fCoordinateZ)
        {
            // The larger value is taken as the east coordinate, so X and Y can arrive in either
            // order. For example, (180000, 600000) becomes east 600000, north 180000.
            Double dSwissX = Math.Max(p_fCoordinateX, p_fCoordinateY);
            Double dSwissY = Math.Min(p_fCoordinateX, p_fCoordinateY);
            // The conversion takes LV03: LV95 is LV03 plus 2,000,000 m east and 1,000,000 m north.
            if (GetIsLV95SwissCoordSystem((float)dSwissX, (float)dSwissY))
            {
                dSwissX -= 2000000;
                dSwissY -= 1000000;
            }
            // Without a height, the Swiss average altitude of 548 m is used; it only slightly
            // changes the result.
            Double dSwissAltitude = p_fCoordinateZ.HasValue ? p_fCoordinateZ.Value : SwitzerlandAvgAltitude;

            Double dLatitude = Double.NaN;
            Double dLongitude = Double.NaN;
            Double dHeight = Double.NaN;

            ApproxSwissProj.LV03toWGS84(dSwissX, dSwissY, dSwissAltitude, ref dLatitude, ref dLongitude, ref dHeight);

            // Returns the result as (latitude, longitude), the same X/Y order used for WGS84
            // items.
            return new PointF((Single)dLatitude, (Single)dLongitude);
        }

        /// <summary>
        /// Conversion des coordonnées en LV03
        /// </summary>
        /// <param name="p_dLatitude"></param>
        /// <param name="p_dLongitude"></param>
        /// <param name="p_dAltitude"></param>
        /// <returns></returns>
        public static PointF GetLV03SwissCoordinates(double p_dLatitude, double p_dLongitude, double? p_dAltitude)
        {
            Double dLatitude = p_dLatitude;
            Double dLongitude = p_dLongitude;
            Double dAltitude = p_dAltitude.HasValue ? p_dAltitude.Value : SwitzerlandAvgAltitude;

            Double dSwissX = Double.NaN;
            Double dSwissY = Double.NaN;
            Double dSwissAltitude = Double.NaN;

            ApproxSwissProj.WGS84toLV03(dLatitude, dLongitude, dAltitude, ref dSwissX, ref dSwissY, ref dSwissAltitude);

            // The larger value goes into X, the same rule the reverse conversion uses.
            float fCoordinateX = (float)Math.Max(dSwissX, dSwissY);
            float fCoordinateY = (float)Math.Min(dSwissX, dSwissY);

            return new PointF(fCoordinateX, fCoordinateY);
        }

        /// <summary>
        /// Détermine le rectangle couvrant les éléments cités
        /// </summary>
        /// <param name="p_arbcdiItems"></param>
        /// <returns></returns>
        public static RectangleF? GetBounds(System.Collections.Generic.IEnumerable<BaseCoordinatesItem> p_arbcdiItems)
        {
            // Returns null for a null sequence and also when no item has coordinates.
            if (p_arbcdiItems == null)
                return null;

            bool bHasCoordinates = false;
            float fLeft = float.MaxValue;
            // "Top" tracks the largest Y, so the height fBottom - fTop is zero or negative.
            // Callers should use the Top and Bottom edges directly rather than the height.
            float fTop = float.MinValue;
            float fRight = float.MinValue;
            float fBottom = float.MaxValue;

            foreach (BaseCoordinatesItem bciItem in p_arbcdiItems)
            {
                if (!bciItem.HasCoordinates)
                    continue;

                bHasCoordinates = true;

                // Position is read even for Swiss items, so the bounds are always in WGS84, as
                // (latitude, longitude).
                if (bciItem.Position.Value.X < fLeft)
                    fLeft = bciItem.Position.Value.X;

                if (bciItem.Position.Value.Y > fTop)
                    fTop = bciItem.Position.Value.Y;

                if (bciItem.Position.Value.X > fRight)
                    fRight = bciItem.Position.Value.X;

                if (bciItem.Position.Value.Y < fBottom)
                    fBottom = bciItem.Position.Value.Y;
            }

            if (!bHasCoordinates)
                return null;

            return new RectangleF(fLeft, fTop, fRight - fLeft, fBottom - fTop);
        }

        public static PointF GetCenter(RectangleF p_rectValue)
        {
            // Midpoint of the edges. Because the height may be negative, it is computed from
            // Left/Right and Top/Bottom rather than from the width and height.
            float fCurX = (p_rectValue.Left + p_rectValue.Right) / 2;
            float fCurY = (p_rectValue.Top + p_rectValue.Bottom) / 2;

            return new PointF(fCurX, fCurY);
        }

        /// <summary>
        /// Détermine le rayon d'un rectangle
        /// </summary>
        /// <param name="p_rectValue"></param>
        /// <returns>Rayon en m</returns>
        public static float GetRadius(RectangleF p_rectValue)
        {
            // Builds Locations from Left/Top and Right/Bottom, meaning (X, Y). This matches
            // rectangles from GetBounds, whose X is latitude and Y is longitude.
            Location locTopLeft = new Location(p_rectValue.Left, p_rectValue.Top);
            Location locBottomRight = new Location(p_rectValue.Right, p_rectValue.Bottom);
            // Half the diagonal in metres. For example, a diagonal of 2 km gives 1000.
            return (float)Location.CalculateDistance(locTopLeft, locBottomRight, DistanceUnits.Kilometers) * 1000 / 2;
        }

        /// <summary>
        /// Fournit l'éventuelle distance entre deux positions
        /// </summary>
        /// <param name="p_pPosition"></param>
        /// <returns>Distance en mètres</returns>
        public float? GetDistance(Position p_pPosition)
        {
            if (!HasCoordinates)
                return null;

            PointF? curPosition;
            // The target is converted into this item's own system, so the distance is a plane
            // distance in Swiss metres or a great-circle distance.
            if (IsSwissCoordSystem)
            {
                curPosition = GetLV03SwissCoordinates(p_pPosition.Latitude, p_pPosition.Longitude, null);
                // LV95 is LV03 plus 2,000,000 m east and 1,000,000 m north.
                if (IsLV95SwissCoordSystem)
                    curPosition = new PointF(curPosition.Value.X + 2000000, curPosition.Value.Y + 1000000);
            }
            else
            {
                double dLatitude = p_pPosition.Latitude;
                double dLongitude = p_pPosition.Longitude;
                curPosition = new PointF((float)dLatitude, (float)dLongitude);
            }

            return GetDistance(curPosition.Value.X, curPosition.Value.Y);
        }

        /// <summary>
        /// Fournit l'éventuelle distance entre deux éléments de la base
        /// </summary>
        /// <param name="p_bciItem"></param>
        /// <returns>Distance en mètres</returns>
        public float? GetDistance(Base2DCoordinatesItem p_bciItem)
        {
            if (p_bciItem == null)
                return null;

            if (!HasCoordinates)
                return null;

            if (!p_bciItem.HasCoordinates)
                return null;

            // An item of another system is compared through its WGS84 position.
            if (IsLV03SwissCoordSystem != p_bciItem.IsLV03SwissCoordSystem || IsLV95SwissCoordSystem != p_bciItem.IsLV95SwissCoordSystem)
                return GetDistance(new Position(p_bciItem.Position.Value.X, p_bciItem.Position.Value.Y));

            // Passes the other item's raw coordinates, both items being in the same system.
            return GetDistance(p_bciItem.CoordinateX.Value, p_bciItem.CoordinateY.Value);
        }

        /// <summary>
        /// Fournit l'éventuelle distance entre deux éléments de la base
        /// </summary>
        /// <param name="p_fCoordinateX"></param>
        /// <param name="p_fCoordinateY"></param>
        /// <returns>Distance en mètres</returns>
        public float? GetDistance(float p_fCoordinateX, float p_fCoordinateY)
        {
            if (IsSwissCoordSystem)
            {
                // Swiss coordinates are in metres. For example, a difference of (300, 400) gives
                // 500 m.
                float fDifferenceX = CoordinateX.Value - p_fCoordinateX;
                float fDifferenceY = CoordinateY.Value - p_fCoordinateY;

                return (float)Math.Sqrt(Math.Pow(fDifferenceX, 2) + Math.Pow(fDifferenceY, 2));
            }

            Location locPosition2 = new Location(p_fCoordinateX, p_fCoordinateY);
            // For WGS84 items, the distance comes back in kilometres and is multiplied by 1000 to
            // give metres.
            return (float?)Location.CalculateDistance(ThisLocation, locPosition2, DistanceUnits.Kilometers) * 1000;
        }

        /// <summary>
        /// Permet de changer la position de l'objet
        /// </summary>
        /// <param name="p_pTarget"></param>
        /// <param name="p_bIsSwissCoordinates"></param>
        public void MoveToPosition(Position p_pTarget, bool? p_bIsSwissCoordinates = null)
        {
            Double dLatitude = p_pTarget.Latitude;
            Double dLongitude = p_pTarget.Longitude;

            // The target is kept as WGS84 (latitude, longitude) unless it is converted to Swiss
            // below.
            PointF pfPosition = new PointF((float)dLatitude, (float)dLongitude);

            // When no system is given, the item's current system is kept. An item with no
            // coordinates is therefore saved as WGS84.
            bool bIsSwissCoordinates = p_bIsSwissCoordinates ?? IsSwissCoordSystem; // le système d'origine
            // The target is always saved as LV03, even if the item was in LV95 before.
            if (bIsSwissCoordinates)
                pfPosition = GetLV03SwissCoordinates(dLatitude, dLongitude, null);

            CoordinateX = pfPosition.X;
            CoordinateY = pfPosition.Y;

            // Clears the cache so that Position is recalculated from the new coordinates.
            m_pfPosition = null;
        }

        #endregion

        #region Private and protected methods

        /// <summary>
        /// Teste si les coordonnées sont dans le système WGS84
        /// </summary>
        /// <param name="p_bciValue"></param>
        /// <returns></returns>
        static bool GetIsWGS84CoordSystem(Base2DCoordinatesItem p_bciValue)
        {
            if (!p_bciValue.HasCoordinates)
                return false;

            return GetIsWGS84CoordSystem(p_bciValue.CoordinateX.Value, p_bciValue.CoordinateY.Value);
        }

        /// <summary>
        /// Teste si les coordonnées sont dans le système WGS84
        /// </summary>
        /// <param name="p_fCoordinateX"></param>
        /// <param name="p_fCoordinateY"></param>
        /// <returns></returns>
        static bool GetIsWGS84CoordSystem(float p_fCoordinateX, float p_fCoordinateY)
        {
            // X is longitude-bounded to ±180 and Y to ±90. This is looser than the reading of X as
            // latitude elsewhere in the class.
            if (p_fCoordinateX < -180d)
                return false;

            if (p_fCoordinateY < -90d)
                return false;

            if (p_fCoordinateX > 180d)
                return false;

            if (p_fCoordinateY > 90d)
                return false;

            return true;
        }

        /// <summary>
        /// Fournit sous forme d'un booléen si les coordonnées sont dans le système Suisse LV03
        /// </summary>
        /// <param name="p_bciValue"></param>
        /// <returns></returns>
        static bool GetIsLV03SwissCoordSystem(Base2DCoordinatesItem p_bciValue)
        {
            if (!p_bciValue.HasCoordinates)
                return false;

            return GetIsLV03SwissCoordSystem(p_bciValue.CoordinateX.Value, p_bciValue.CoordinateY.Value);
        }

        /// <summary>
        /// Fournit sous forme d'un booléen si les coordonnées sont dans le système Suisse LV03
        /// </summary>
        /// <param name="p_fCoordinateX"></param>
        /// <param name="p_fCoordinateY"></param>
        /// <returns></returns>
        static bool GetIsLV03SwissCoordSystem(float p_fCoordinateX, float p_fCoordinateY)
        {
            // The LV03 and LV95 ranges do not overlap on X, so at most one of the two Swiss tests
            // can be true.
            if (p_fCoordinateX < 450000)
                return false;

            if (p_fCoordinateY < 50000)
                return false;

            if (p_fCoordinateX > 850000)
                return false;

            if (p_fCoordinateY > 300000)
                return false;

            return true;
        }

        /// <summary>
        /// Fournit sous forme d'un booléen si les coordonnées sont dans le système Suisse LV95
        /// </summary>
        /// <param name="p_bciValue"></param>
        /// <returns></returns>
        static bool GetIsLV95SwissCoordSystem(Base2DCoordinatesItem p_bciValue)
        {
            if (!p_bciValue.HasCoordinates)
                return false;

            return GetIsLV95SwissCoordSystem(p_bciValue.CoordinateX.Value, p_bciValue.CoordinateY.Value);
        }

        /// <summary>
        /// Fournit sous forme d'un booléen si les coordonnées sont dans le système Suisse LV95
        /// </summary>
        /// <param name="p_fCoordinateX"></param>
        /// <param name="p_fCoordinateY"></param>
        /// <returns></returns>
        static bool GetIsLV95SwissCoordSystem(float p_fCoordinateX, float p_fCoordinateY)
        {
            if (p_fCoordinateX < 2450000)
                return false;

            if (p_fCoordinateY < 150000)
                return false;

            if (p_fCoordinateX > 2850000)
                return false;

            if (p_fCoordinateY > 2300000)
                return false;

            return true;
        }

        /// <summary>
        /// Throws when either coordinate is null.
        /// </summary>
        static Location GetLocation(Base2DCoordinatesItem p_bciItem) => new Location(p_bciItem.CoordinateX.Value, p_bciItem.CoordinateY.Value);

        /// <summary>
        /// Calcul interne des coordonnées WGS84
        /// </summary>
        /// <returns>PointF</returns>
        protected virtual PointF InternalGetWGS84Coordinates() => GetWGS84Coordinates(CoordinateX.Value, CoordinateY.Value, null);

        /// <summary>
        /// Fournit la description pour calcul de distance
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDescription() => string.Empty;

        #endregion
    }
}
