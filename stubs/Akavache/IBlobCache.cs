// Stand-in for the Akavache SDK: the cache interface, raw operations on JSON text by key.
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A key/value store of JSON texts with optional absolute expiry.
    /// </summary>
    public interface IBlobCache : IDisposable
    {
        /// <summary>
        /// Stores the JSON text under the key; a null expiry never expires.
        /// </summary>
        IObservable<Unit> Insert(string key, string json, DateTimeOffset? absoluteExpiration);

        /// <summary>
        /// The JSON text under the key; fails with KeyNotFoundException when it is missing or expired.
        /// </summary>
        IObservable<string> Get(string key);

        /// <summary>
        /// The keys of the entries that have not expired.
        /// </summary>
        IObservable<IEnumerable<string>> GetAllKeys();

        IObservable<Unit> Invalidate(string key);

        /// <summary>
        /// Writes the entries to the cache's file.
        /// </summary>
        IObservable<Unit> Flush();
    }
}
