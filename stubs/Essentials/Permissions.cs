// Stand-in for Xamarin.Essentials: Permissions, answering the status the host sets.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// As on Android, a permission the app never requested checks as Denied; once requested (the
    /// device remembers it across starts) it answers Status, which the host (or a test) sets:
    /// Granted unless told otherwise. No dialog is shown.
    /// </summary>
    public static class Permissions
    {
        public static PermissionStatus Status { get; set; } = PermissionStatus.Granted;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
        {
            return Task.FromResult(Preferences.Get(RequestedKey<TPermission>(), false) ? Status : PermissionStatus.Denied);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
        {
            Preferences.Set(RequestedKey<TPermission>(), true);
            return Task.FromResult(Status);
        }

        private static string RequestedKey<TPermission>() => "permission_requested_" + typeof(TPermission).Name;

        /// <summary>
        /// Location while the app is in use.
        /// </summary>
        public class LocationWhenInUse
        {
        }

        /// <summary>
        /// The camera.
        /// </summary>
        public class Camera
        {
        }
    }
}
