/*
 * Static facade that forwards notification registration, push handling, the message list, the
 * unread count and read-state changes to the IMessagingService resolved from the container on each
 * access.
 */
namespace Obdeno
{
    public static class MessagingService
    {
        private static IMessagingService MessagingServiceImp => AppContainer.Resolve<IMessagingService>();

        public static async System.Threading.Tasks.Task RegisterForNotifications()
            => await MessagingServiceImp.RegisterForNotifications();

        public static void HandlePushNotification()
            => MessagingServiceImp.HandlePushNotification();

        public static System.Collections.Generic.IEnumerable<Message> GetAllMessages()
            => MessagingServiceImp.GetAllMessages();

        /// <summary>
        /// Read from the implementation on every access rather than cached here.
        /// </summary>
        public static int UnreadMessageCount
            => MessagingServiceImp.UnreadMessageCount;

        public static void RefreshMessages()
            => MessagingServiceImp.RefreshMessages();

        public static void MarkMessageRead(string messageId)
            => MessagingServiceImp.MarkMessageRead(messageId);
    }
}
