using System;

namespace Obdeno
{
    /// <summary>
    /// Time constants for cache expirations.
    /// </summary>
    public static class TimeUtil
    {
        /// <summary>
        /// An expiration that never comes in practice (100 years); small enough to add to the
        /// current time, which TimeSpan.MaxValue is not.
        /// </summary>
        public static readonly TimeSpan NEVER = TimeSpan.FromDays(36500);
    }
}
