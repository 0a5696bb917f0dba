/*
 * Typed asynchronous secure storage by key, with optional absolute expiration on insert;
 * invalidation is also typed.
 */
using System;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface ISecureCache
    {
        Task<T> GetObject<T>(string key);
        Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
        Task InvalidateObject<T>(string key);
    }
}
