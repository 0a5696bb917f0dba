/*
 * Asynchronous keyed object cache with reads, inserts, key listing and invalidation. Inserts take
 * either no expiration argument or a TimeSpan, while GetOrCreateObject takes an optional absolute
 * DateTimeOffset.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IUserCache
    {
        Task<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null);
        Task<T> GetObject<T>(string key);
        Task InsertObject<T>(string key, T value);
        Task InsertObject<T>(string key, T value, TimeSpan timeSpan);
        Task<IEnumerable<string>> GetAllKeys();
        Task Invalidate(string key);
    }
}
