/*
 * Requests and reports location and camera permissions through Xamarin.Essentials, mapping the
 * platform status onto the app's PermissionStatusPref. The last result of each request is kept in
 * a field and saved in Preferences, so a new instance starts from what earlier runs recorded. The
 * status getters combine that remembered value with a fresh platform check to tell a permission
 * never asked for from one that was refused. Notifications use fixed virtual defaults.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;

namespace Obdeno
{
    public class PermissionsService : IPermissionsService
    {
        const string LOCATION_STATUS_KEY = "LOCATION_MONITORING_STATUS";
        const string CAMERA_STATUS_KEY = "CAMERA_MONITORING_STATUS";
        PermissionStatusPref _locationMonitoringStatus;
        PermissionStatusPref _cameraStatus;

        public PermissionsService()
        {
            // A key never written reads back as 0 cast to PermissionStatusPref.
            _locationMonitoringStatus = GetPermissionStatusPref(LOCATION_STATUS_KEY);
            _cameraStatus = GetPermissionStatusPref(CAMERA_STATUS_KEY);
        }

        public async Task RequestLocationPermission()
        {
            // A failed request is only logged; the field and the stored value keep their previous
            // contents.
            try
            {
                var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                _locationMonitoringStatus = TranslatePermissionStatusPref(status);
                SetPermissionStatusPref(_locationMonitoringStatus, LOCATION_STATUS_KEY);
            }
            catch (Exception ex)
            {
                Logging.LogError("Error requesting location permission", ex);
            }
        }

        public async Task<PermissionStatusPref> RequestCameraPermission()
        {
            try
            {
                var status = await Permissions.RequestAsync<Permissions.Camera>();
                _cameraStatus = TranslatePermissionStatusPref(status);
                SetPermissionStatusPref(_cameraStatus, CAMERA_STATUS_KEY);
                return _cameraStatus;
            }
            catch (Exception ex)
            {
                Logging.LogError("Error requesting camera permission", ex);
            }

            // Reached only when the request threw, leaving the remembered camera status unchanged.
            return PermissionStatusPref.NotDetermined;
        }

        public async Task<PermissionStatusPref> GetLocationMonitoringStatus()
        {
            var locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            // If permissions is turned off in the settings, the app terminates, therefore the app does not know
            if (_locationMonitoringStatus == PermissionStatusPref.NotDetermined && locationStatus == PermissionStatus.Denied)
                return PermissionStatusPref.NotDetermined;

            // Otherwise the live platform status wins, even if the remembered value differs.
            return TranslatePermissionStatusPref(locationStatus);
        }

        public async Task<PermissionStatusPref> GetCameraPermissionStatus()
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

            // Same rule as for location: Denied is reported as NotDetermined while the remembered
            // camera value is still NotDetermined.
            if (_cameraStatus == PermissionStatusPref.NotDetermined && cameraStatus == PermissionStatus.Denied)
                return PermissionStatusPref.NotDetermined;

            return TranslatePermissionStatusPref(cameraStatus);
        }

        /// <summary>
        /// Virtual, so a subclass can replace this fixed Allowed answer and the empty request
        /// below.
        /// </summary>
        public virtual PermissionStatusPref GetNotificationsStatus()
        {
            return PermissionStatusPref.Allowed;
        }

        public virtual void RequestNotificationsPermission()
        {

        }

        PermissionStatusPref TranslatePermissionStatusPref(PermissionStatus status)
        {
            // Denied and Granted map directly; every other platform status, such as Restricted or
            // Unknown, becomes NotDetermined.
            switch (status)
            {
                case PermissionStatus.Denied:
                    return PermissionStatusPref.Denied;

                case PermissionStatus.Granted:
                    return PermissionStatusPref.Allowed;

                default:
                    return PermissionStatusPref.NotDetermined;
            }
        }

        void SetPermissionStatusPref(PermissionStatusPref status, string key)
        {
            Preferences.Set(key, (int)status);
        }

        PermissionStatusPref GetPermissionStatusPref(string key)
        {
            return (PermissionStatusPref)Preferences.Get(key, 0);
        }
    }
}
