/*
 * Delegate type for events that pass the raising object and an EventArgsAddress payload.
 */
using System;
namespace Obdeno
{
    public delegate void EventHandlerAddress(Object sender, EventArgsAddress e);
}
