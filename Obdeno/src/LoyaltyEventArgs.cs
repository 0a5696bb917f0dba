/*
 * Event payload that carries a loyalty user to event handlers.
 */
using System;

namespace Obdeno
{
    public class LoyaltyEventArgs:EventArgs
    {
        public LoyaltyUser User { get; set; }
    }
}
