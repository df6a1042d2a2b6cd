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
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    /// <summary>
    /// Runtime permissions.
    /// </summary>
    public static class Permissions
    {
        private static readonly HashSet<Type> m_hsGranted = new HashSet<Type>();

        #region Static access

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => new TPermission().ShouldShowRationale();

        #endregion

        #region Permission classes

        /// <summary>
        /// A permission: denied until requested, then granted (the user taps Allow).
        /// </summary>
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                lock (m_hsGranted)
                {
                    return Task.FromResult(m_hsGranted.Contains(GetType()) ? PermissionStatus.Granted : PermissionStatus.Denied);
                }
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                lock (m_hsGranted)
                {
                    m_hsGranted.Add(GetType());
                }
                return Task.FromResult(PermissionStatus.Granted);
            }

            /// <summary>
            /// False: the user never refused.
            /// </summary>
            public virtual bool ShouldShowRationale() => false;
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
