/*
 * Event data carrying the address that a selection event reports.
 */
using System;

namespace Obdeno
{
    public class EventArgsAddress : EventArgs
    {
        public Address Address { get; set; }

    }
}
