/*
 * Asynchronous key-value cache with optional absolute expiration. GetOrCreateObject takes a
 * synchronous factory and GetOrFetchObject an asynchronous one; Shutdown is synchronous.
 */
using System;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface ILocalCache
    {
        Task<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null);
        Task Invalidate(string key);
        Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
        Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null);
        void Shutdown();
    }
}
