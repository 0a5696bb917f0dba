// Stand-in for the Akavache SDK: a cache kept in memory and written to one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// One named cache; its file is {LocalApplicationData}/{BlobCache.ApplicationName}/{name}.json,
    /// read on first use and rewritten after every change.
    /// </summary>
    public class FileBlobCache : IBlobCache
    {
        private readonly string _name;
        private readonly object _lock = new object();
        private Dictionary<string, Entry> _entries;
        private string _path;

        public FileBlobCache(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Insert takes JSON text here, while Akavache's IBlobCache.Insert takes raw bytes, and
        /// each cache is one JSON file instead of Akavache's SQLite database.
        /// </summary>
        public IObservable<Unit> Insert(string key, string json, DateTimeOffset? absoluteExpiration)
        {
            lock (_lock)
            {
                Entries()[key] = new Entry { Json = json, Expires = absoluteExpiration };
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<string> Get(string key)
        {
            lock (_lock)
            {
                if (Entries().TryGetValue(key, out var entry) && !entry.IsExpired)
                {
                    return Observable.Return(entry.Json);
                }
            }
            return Observable.Throw<string>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (_lock)
            {
                return Observable.Return(Entries().Where(e => !e.Value.IsExpired).Select(e => e.Key).ToList().AsEnumerable());
            }
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (_lock)
            {
                if (Entries().Remove(key))
                {
                    Save();
                }
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Flush()
        {
            lock (_lock)
            {
                if (_entries != null)
                {
                    Save();
                }
            }
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// In this stub, Dispose only flushes and the cache stays usable. In Akavache, a disposed
        /// cache refuses further calls.
        /// </summary>
        public void Dispose()
        {
            Flush();
        }

        private Dictionary<string, Entry> Entries()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), BlobCache.ApplicationName, _name + ".json");
            // The file is (re)read when first used and when Registrations.Start has named another folder.
            if (_entries == null || path != _path)
            {
                _path = path;
                _entries = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path), FileSettings)
                    : new Dictionary<string, Entry>();
            }
            return _entries;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var live = _entries.Where(e => !e.Value.IsExpired).ToDictionary(e => e.Key, e => e.Value);
            File.WriteAllText(_path, JsonConvert.SerializeObject(live, FileSettings));
        }

        // The file's own format does not follow the app's JsonConvert.DefaultSettings.
        private static readonly JsonSerializerSettings FileSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };

        private class Entry
        {
            public string Json { get; set; }

            public DateTimeOffset? Expires { get; set; }

            [JsonIgnore]
            public bool IsExpired => Expires.HasValue && Expires.Value <= DateTimeOffset.Now;
        }
    }
}
