using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Location permission and position. A permission status different from the last one seen is
    /// broadcast as LOCATION_PERMISSION_CHANGED (sender Application, argument
    /// PermissionStatusPref); every new position as POSTAL_CODE_CHANGED (sender Application).
    /// </summary>
    public static class LocationManager
    {
        private static IPermissionsService PermissionsService => AppContainer.Resolve<IPermissionsService>();
        private static ILocationServices LocationServices => AppContainer.Resolve<ILocationServices>();
        private static IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        private static PermissionStatusPref? _lastStatus;

        /// <summary>
        /// Refreshes the position when location is allowed; asks for it (explainer page) when it
        /// was never decided and the ask is not postponed.
        /// </summary>
        public static async Task Initialize()
        {
            var status = await PermissionsService.GetLocationMonitoringStatus();
            if (status == PermissionStatusPref.Allowed)
            {
                RefreshLocation();
            }
            else if (status == PermissionStatusPref.NotDetermined && PrefsService.MustAskLocationPermission())
            {
                await PageFlowManager.AskLocationPermission();
            }
        }

        public static async Task RequestLocationPermission()
        {
            if (await PermissionsService.GetLocationMonitoringStatus() == PermissionStatusPref.NotDetermined)
            {
                await PermissionsService.RequestLocationPermission();
            }

            RefreshLocation();
        }

        public static void PostponeRequestForPermission()
        {
            PrefsService.PostponeAskLocationPermission();
        }

        public static async Task<bool> IsLocationAvailable()
        {
            return await PermissionsService.GetLocationMonitoringStatus() == PermissionStatusPref.Allowed
                && LocationServices.Location != null;
        }

        /// <summary>
        /// Reported by the platform (through App) or by RefreshLocation; only a change from the
        /// last status seen refreshes the position.
        /// </summary>
        public static void OnLocationPermissionChanged(PermissionStatusPref status)
        {
            if (status == _lastStatus)
            {
                return;
            }

            _lastStatus = status;
            if (status == PermissionStatusPref.Allowed)
            {
                RefreshLocation();
            }
        }

        /// <summary>
        /// async void: callers go on while the position is read; failures are only logged.
        /// </summary>
        public static async void RefreshLocation()
        {
            try
            {
                var status = await PermissionsService.GetLocationMonitoringStatus();
                if (status != _lastStatus)
                {
                    _lastStatus = status;
                    MessagingCenter.Send<Application, PermissionStatusPref>(Application.Current, Messages.LOCATION_PERMISSION_CHANGED, status);
                }

                if (status == PermissionStatusPref.Allowed)
                {
                    await LocationServices.UpdateLocation();
                    MessagingCenter.Send<Application>(Application.Current, Messages.LOCATION_CHANGED);
                }
            }
            catch (Exception e)
            {
                Logging.LogError("Error refreshing location", e);
            }
        }
    }
}
