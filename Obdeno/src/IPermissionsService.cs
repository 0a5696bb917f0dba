/*
 * Permission contract for location, camera and notifications. Camera calls and the location status
 * return a PermissionStatusPref; notification status is read synchronously, and its request
 * returns nothing to await.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IPermissionsService
    {
        Task RequestLocationPermission();
        Task<PermissionStatusPref> RequestCameraPermission();
        Task<PermissionStatusPref> GetLocationMonitoringStatus();
        Task<PermissionStatusPref> GetCameraPermissionStatus();
        PermissionStatusPref GetNotificationsStatus();
        void RequestNotificationsPermission();
    }
}
