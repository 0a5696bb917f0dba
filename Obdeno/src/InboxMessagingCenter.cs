using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Inbox access over MessagingService plus subscriptions to inbox events: RefreshMessages
    /// reloads the inbox and then raises InboxUpdated for the subscribers of that event.
    /// </summary>
    public static class InboxMessagingCenter
    {
        private static readonly Dictionary<object, (MessagingEvent Event, Action<string> Callback)> _subscribers
            = new Dictionary<object, (MessagingEvent Event, Action<string> Callback)>();

        /// <summary>
        /// One subscription per subscriber; subscribing again replaces it.
        /// </summary>
        public static void Subscribe(object subscriber, MessagingEvent messagingEvent, Action<string> callback)
        {
            _subscribers[subscriber] = (messagingEvent, callback);
        }

        public static void Unsubscribe(object subscriber)
        {
            _subscribers.Remove(subscriber);
        }

        /// <summary>
        /// Newest first.
        /// </summary>
        public static IEnumerable<Message> GetAllMessages()
        {
            return MessagingService.GetAllMessages()?.OrderByDescending(m => m.SentDate).ToList();
        }

        public static void MarkMessageRead(string id)
        {
            MessagingService.MarkMessageRead(id);
        }

        public static void RefreshMessages()
        {
            MessagingService.RefreshMessages();
            Raise(MessagingEvent.InboxUpdated);
        }

        private static void Raise(MessagingEvent messagingEvent)
        {
            foreach (var subscription in _subscribers.Values.Where(s => s.Event.HasFlag(messagingEvent)).ToList())
            {
                subscription.Callback(messagingEvent.ToString());
            }
        }
    }
}
