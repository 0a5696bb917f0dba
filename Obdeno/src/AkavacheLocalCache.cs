/*
 * Adapts Akavache's machine-wide local blob cache to ILocalCache by forwarding each call to the
 * BlobCache.LocalMachine instance captured at construction. Each async method awaits the
 * observable Akavache returns, which the System.Reactive.Linq import makes awaitable.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Akavache;

namespace Obdeno
{
    public class AkavacheLocalCache : ILocalCache
    {
        public AkavacheLocalCache()
        {
            _localCacheImp = BlobCache.LocalMachine;
        }

        #region ILocalCache implementation

        public async Task<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) => await _localCacheImp.GetOrCreateObject(key, fetchFunc, absoluteExpiration);

        public async Task Invalidate(string key) => await _localCacheImp.Invalidate(key);

        public async Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null) => await _localCacheImp.InsertObject(key, value, absoluteExpiration);

        /// <summary>
        /// Returns the cached value when present; otherwise runs fetchFunc, stores its result under
        /// key and returns it.
        /// </summary>
        public async Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) => await _localCacheImp.GetOrFetchObject(key, fetchFunc, absoluteExpiration);

        public void Shutdown()
        {
            // Shuts down every BlobCache store, not only this one, and blocks until pending writes
            // are flushed.
            BlobCache.Shutdown().Wait();
        }

        #endregion

        private readonly IBlobCache _localCacheImp;
    }
}
