// Stand-in for Xamarin.Essentials.DeviceInfo / DeviceDisplay (Xamarin.Essentials package): a
// physical phone with one fixed screen density.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Kind of device.
    /// </summary>
    public enum DeviceType
    {
        Physical
    }

    /// <summary>
    /// The device: a physical phone.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    /// <summary>
    /// Screen metrics.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double density)
        {
            Density = density;
        }

        /// <summary>
        /// Pixels per device-independent unit.
        /// </summary>
        public double Density { get; }
    }

    /// <summary>
    /// The device's screen (density 2.625, a common phone).
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(2.625);
    }
}
