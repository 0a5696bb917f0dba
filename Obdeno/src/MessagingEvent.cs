/*
 * Bit flags for messaging events; values combine, so 3 means both InboxUpdated and
 * NotificationOpened.
 */
using System;
namespace Obdeno
{
    [Flags]
    public enum MessagingEvent
    {
        InboxUpdated = 1,
        NotificationOpened = 2
    }
}
