/*
 * Adapts Akavache's per-user blob cache, BlobCache.UserAccount, to IUserCache; every member
 * forwards to that one instance and awaits the observable it returns.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Akavache;

namespace Obdeno
{
    public class AkavacheUserCache : IUserCache
    {
        public AkavacheUserCache()
        {
            _cacheImp = BlobCache.UserAccount;
        }

        #region IUserCache implementation

        /// <summary>
        /// Akavache faults with KeyNotFoundException when key is absent, so callers get an
        /// exception rather than a default value.
        /// </summary>
        public async Task<T> GetObject<T>(string key) => await _cacheImp.GetObject<T>(key);

        public async Task<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) => await _cacheImp.GetOrCreateObject(key, fetchFunc, absoluteExpiration);

        public async Task InsertObject<T>(string key, T value) => await _cacheImp.InsertObject(key, value);

        /// <summary>
        /// Expiry is timeSpan counted from the moment of insertion.
        /// </summary>
        public async Task InsertObject<T>(string key, T value, TimeSpan timeSpan) => await _cacheImp.InsertObject(key, value, timeSpan);

        public async Task<IEnumerable<string>> GetAllKeys() => await _cacheImp.GetAllKeys();

        public async Task Invalidate(string key) => await _cacheImp.Invalidate(key);

        #endregion

        private readonly IBlobCache _cacheImp;
    }
}
