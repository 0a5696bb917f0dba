// Stand-in for Firebase Remote Config (the app's IRemoteConfig on Android).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// The fetched values are the Values table, empty unless a test fills it, so the app's bundled
    /// defaults apply; a fetch activates them at once and tells the app.
    /// </summary>
    public class FirebaseRemoteConfig : RemoteConfigBase, IRemoteConfig
    {
        /// <summary>
        /// Key → JSON value, as the Remote Config console would serve it. It starts from the
        /// members of remote-config.json in the app's data folder, when a test has put one there.
        /// </summary>
        public static IDictionary<string, string> Values { get; set; } = Load(Path.Combine(AndroidHost.DataDirectory, "remote-config.json"));

        private static IDictionary<string, string> Load(string file)
        {
            return File.Exists(file)
                ? JObject.Parse(File.ReadAllText(file)).Properties().ToDictionary(p => p.Name, p => p.Value.ToString(Formatting.None))
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// Like Firebase's GetString: an empty string for a key with no value.
        /// </summary>
        public override string GetConfigValue(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : string.Empty;
        }

        public Task FetchAndActivate()
        {
            NotifyFetched();
            return Task.CompletedTask;
        }
    }
}
