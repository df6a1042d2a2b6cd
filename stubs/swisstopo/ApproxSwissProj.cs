// Stand-in for swisstopo's ApproxSwissProj class (namespace swisstopo.geodesy.gpsref): the
// published approximate formulas between Swiss LV03 projection coordinates and WGS84 (accuracy
// about 1 m).
namespace swisstopo.geodesy.gpsref
{
    /// <summary>
    /// Approximate conversions between Swiss projection coordinates and WGS84.
    /// </summary>
    public static class ApproxSwissProj
    {
        #region LV03toWGS84

        /// <summary>
        /// LV03 Swiss projection coordinates to WGS84.
        /// </summary>
        /// <param name="p_dEast">East coordinate (y) in m</param>
        /// <param name="p_dNorth">North coordinate (x) in m</param>
        /// <param name="p_dHeight">Height above sea level in m</param>
        /// <param name="p_dLatitude">Latitude in decimal degrees</param>
        /// <param name="p_dLongitude">Longitude in decimal degrees</param>
        /// <param name="p_dEllHeight">Ellipsoidal height in m</param>
        public static void LV03toWGS84(double p_dEast, double p_dNorth, double p_dHeight, ref double p_dLatitude, ref double p_dLongitude, ref double p_dEllHeight)
        {
            // Auxiliary values in units of 1000 km from Bern
            double l_dY = (p_dEast - 600000.0) / 1000000.0;
            double l_dX = (p_dNorth - 200000.0) / 1000000.0;

            // Results in units of 10000"
            double l_dLongitude = 2.6779094 + 4.728982 * l_dY + 0.791484 * l_dY * l_dX + 0.1306 * l_dY * l_dX * l_dX - 0.0436 * l_dY * l_dY * l_dY;
            double l_dLatitude = 16.9023892 + 3.238272 * l_dX - 0.270978 * l_dY * l_dY - 0.002528 * l_dX * l_dX - 0.0447 * l_dY * l_dY * l_dX - 0.0140 * l_dX * l_dX * l_dX;

            p_dLongitude = l_dLongitude * 100.0 / 36.0;
            p_dLatitude = l_dLatitude * 100.0 / 36.0;
            p_dEllHeight = p_dHeight + 49.55 - 12.60 * l_dY - 22.64 * l_dX;
        }

        #endregion

        #region WGS84toLV03

        /// <summary>
        /// WGS84 to LV03 Swiss projection coordinates.
        /// </summary>
        /// <param name="p_dLatitude">Latitude in decimal degrees</param>
        /// <param name="p_dLongitude">Longitude in decimal degrees</param>
        /// <param name="p_dEllHeight">Ellipsoidal height in m</param>
        /// <param name="p_dEast">East coordinate (y) in m</param>
        /// <param name="p_dNorth">North coordinate (x) in m</param>
        /// <param name="p_dHeight">Height above sea level in m</param>
        public static void WGS84toLV03(double p_dLatitude, double p_dLongitude, double p_dEllHeight, ref double p_dEast, ref double p_dNorth, ref double p_dHeight)
        {
            // Auxiliary values from the angles in arc seconds, in units of 10000"
            double l_dPhi = (p_dLatitude * 3600.0 - 169028.66) / 10000.0;
            double l_dLambda = (p_dLongitude * 3600.0 - 26782.5) / 10000.0;

            p_dEast = 600072.37 + 211455.93 * l_dLambda - 10938.51 * l_dLambda * l_dPhi - 0.36 * l_dLambda * l_dPhi * l_dPhi - 44.54 * l_dLambda * l_dLambda * l_dLambda;
            p_dNorth = 200147.07 + 308807.95 * l_dPhi + 3745.25 * l_dLambda * l_dLambda + 76.63 * l_dPhi * l_dPhi - 194.56 * l_dLambda * l_dLambda * l_dPhi + 119.79 * l_dPhi * l_dPhi * l_dPhi;
            p_dHeight = p_dEllHeight - 49.55 + 2.73 * l_dLambda + 6.94 * l_dPhi;
        }

        #endregion
    }
}
