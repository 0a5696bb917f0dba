/*
 * Forwards each ISecureCache call to the single IBlobCache taken at construction, awaiting
 * Akavache's observables (through System.Reactive.Linq) so they surface as tasks.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Akavache;

namespace Obdeno
{
    /// <summary>
    /// Keeps sensitive values in Akavache's encrypted store, BlobCache.Secure.
    /// </summary>
    public class AkavacheSecureCache : ISecureCache
    {
        public AkavacheSecureCache()
        {
            _secureCacheImp = BlobCache.Secure;
        }

        #region ISecureCache implementation

        /// <summary>
        /// A missing key surfaces as KeyNotFoundException.
        /// </summary>
        public async Task<T> GetObject<T>(string key) => await _secureCacheImp.GetObject<T>(key);

        /// <summary>
        /// A null expiration keeps the value until it is invalidated.
        /// </summary>
        public async Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null) => await _secureCacheImp.InsertObject(key, value, absoluteExpiration);

        public async Task InvalidateObject<T>(string key) => await _secureCacheImp.InvalidateObject<T>(key);

        #endregion

        /// <summary>
        /// Read once in the constructor; every call uses this same store.
        /// </summary>
        private readonly IBlobCache _secureCacheImp;
    }
}
