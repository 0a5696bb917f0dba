// Stand-in for the Akavache SDK: typed object access over IBlobCache, serialized with Json.NET.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Objects are stored as JSON made with the app's JsonConvert.DefaultSettings.
    /// </summary>
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.Insert(key, JsonConvert.SerializeObject(value), absoluteExpiration);
        }

        /// <summary>
        /// Fails with KeyNotFoundException when the key is missing or expired.
        /// </summary>
        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).Select(json => JsonConvert.DeserializeObject<T>(json));
        }

        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.GetOrFetchObject(key, () => Task.FromResult(fetchFunc()), absoluteExpiration);
        }

        /// <summary>
        /// A missing or expired entry is fetched and stored with the given expiry.
        /// </summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return GetOrFetch(blobCache, key, fetchFunc, absoluteExpiration).ToObservable();
        }

        /// <summary>
        /// The type parameter is not needed here: one key holds one object.
        /// </summary>
        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        private static async Task<T> GetOrFetch<T>(IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration)
        {
            try
            {
                return await blobCache.GetObject<T>(key);
            }
            catch (KeyNotFoundException)
            {
                var value = await fetchFunc();
                await blobCache.InsertObject(key, value, absoluteExpiration);
                return value;
            }
        }
    }
}
