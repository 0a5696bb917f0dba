// Stand-in for the Akavache SDK: expiry given as a time span from now.
using System;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// Overloads that take the expiry relative to the time of the call.
    /// </summary>
    public static class RelativeTimeMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, TimeSpan expiration)
        {
            return blobCache.InsertObject(key, value, DateTimeOffset.Now + expiration);
        }
    }
}
