/*
 * Stores in the user cache whether push notification permission has been requested, and uses that
 * flag to choose how notifications start. InitializePushNotification registers with the messaging
 * service when the flag is true; otherwise it shows the permission prompt through the page flow,
 * but only when preferences say asking is due. RequestForPermission saves the flag before
 * requesting permission and registering, so later calls to InitializePushNotification take the
 * register branch. PostponeRequestForPermission only defers the prompt through preferences.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public static class NotificationsManager
    {
        public const string SETTING_HAS_REQUESTED_PUSH_NOTIFICATIONS = "SETTING_HAS_REQUESTED_PUSH_NOTIFICATIONS";

        /// <summary>
        /// Each access resolves the service from AppContainer again; this class keeps no instance
        /// of its own.
        /// </summary>
        private static IUserCache UserCache => AppContainer.Resolve<IUserCache>();

        private static IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        private static IPermissionsService PermissionsService => AppContainer.Resolve<IPermissionsService>();

        public static async Task SaveHasRequestedPushNotificationsPermission(bool hasRequested)
        {
            await UserCache.InsertObject(SETTING_HAS_REQUESTED_PUSH_NOTIFICATIONS, hasRequested);
        }

        public static async Task<bool> GetHasRequestedPushNotificationsPermission()
        {
            try
            {
                return await UserCache.GetObject<bool>(SETTING_HAS_REQUESTED_PUSH_NOTIFICATIONS);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        public static async Task InitializePushNotification()
        {
            if (await GetHasRequestedPushNotificationsPermission())
            {
                await MessagingService.RegisterForNotifications();
            }
            else if (PrefsService.MustAskNotificationsPermission())
            {
                await PageFlowManager.AskPushNotificationsPermission();
            }
        }

        public static async Task RequestForPermission()
        {
            await SaveHasRequestedPushNotificationsPermission(true);

            PermissionsService.RequestNotificationsPermission();
            await MessagingService.RegisterForNotifications();
        }

        public static void PostponeRequestForPermission()
        {
            PrefsService.PostponeAskNotificationsPermission();
        }
    }
}
