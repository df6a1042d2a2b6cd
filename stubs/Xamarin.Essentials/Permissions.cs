// Stand-in for Xamarin.Essentials.Permissions (Xamarin.Essentials package): the user taps Allow on
// every request, so a permission is granted once it was requested.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// State of a permission.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    /// <summary>
    /// Runtime permissions: denied until requested, then granted (the user taps Allow).
    /// </summary>
    public static class Permissions
    {
        private static readonly HashSet<Type> m_hsGranted = new HashSet<Type>();

        #region Static access

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission
            => Task.FromResult(m_hsGranted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission
        {
            m_hsGranted.Add(typeof(TPermission));
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// False: the user never refused.
        /// </summary>
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission => false;

        #endregion

        #region Permission classes

        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        #endregion
    }
}
