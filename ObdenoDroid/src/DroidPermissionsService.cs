using Xamarin.Essentials;

namespace Obdeno.Droid
{
    /// <summary>
    /// Android's notification permission: not determined until the app requests it, then what the
    /// device answers; the answer is kept like the location and camera results.
    /// </summary>
    public class DroidPermissionsService : PermissionsService
    {
        const string NOTIFICATIONS_STATUS_KEY = "NOTIFICATIONS_STATUS";

        public override PermissionStatusPref GetNotificationsStatus()
        {
            return (PermissionStatusPref)Preferences.Get(NOTIFICATIONS_STATUS_KEY, 0);
        }

        public override void RequestNotificationsPermission()
        {
            var status = Permissions.Status == PermissionStatus.Granted ? PermissionStatusPref.Allowed : PermissionStatusPref.Denied;
            Preferences.Set(NOTIFICATIONS_STATUS_KEY, (int)status);
        }
    }
}
