// Stand-in for the push-notification and inbox SDK (the app's IMessagingService on Android).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// Holds the inbox messages delivered to it with Deliver (no push server is reached) and keeps
    /// their read state.
    /// </summary>
    public class PushInboxService : IMessagingService
    {
        private static readonly List<Message> Inbox = new List<Message>();

        public static bool IsRegistered { get; private set; }

        /// <summary>
        /// A message arriving from the push server.
        /// </summary>
        public static void Deliver(Message message)
        {
            message.AlertMessage = message.AlertMessage ?? new MarketingCloudMessage();
            lock (Inbox)
            {
                Inbox.Add(message);
            }
            Console.WriteLine($"[push] {message.Title}");
        }

        public int UnreadMessageCount
        {
            get
            {
                lock (Inbox)
                {
                    return Inbox.Count(m => m.IsUnread);
                }
            }
        }

        public Task RegisterForNotifications()
        {
            IsRegistered = true;
            Console.WriteLine("[push] registered for notifications");
            return Task.CompletedTask;
        }

        public void HandlePushNotification()
        {
        }

        public IEnumerable<Message> GetAllMessages()
        {
            lock (Inbox)
            {
                return Inbox.ToList();
            }
        }

        /// <summary>
        /// The inbox is kept here, so there is nothing to fetch.
        /// </summary>
        public void RefreshMessages()
        {
        }

        public void MarkMessageRead(string messageId)
        {
            lock (Inbox)
            {
                foreach (var message in Inbox.Where(m => m.Id == messageId))
                    message.IsUnread = false;
            }
        }
    }
}
