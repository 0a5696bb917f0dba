/*
 * Inbox and push contract: register for notifications, handle a push, list messages, count unread
 * ones, refresh, and mark a message read by ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IMessagingService
    {
        Task RegisterForNotifications();

        void HandlePushNotification();

        IEnumerable<Message> GetAllMessages();

        int UnreadMessageCount { get; }

        void RefreshMessages();

        void MarkMessageRead(string messageId);
    }
}
