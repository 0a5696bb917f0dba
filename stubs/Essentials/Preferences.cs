// Stand-in for Xamarin.Essentials: Preferences, kept in a JSON file in the app's data folder.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values live in {LocalApplicationData}/Obdeno/preferences.json, read on first use and
    /// rewritten on every Set.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Lock = new object();
        private static JObject _values;

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);

        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        public static long Get(string key, long defaultValue) => Get<long>(key, defaultValue);

        public static double Get(string key, double defaultValue) => Get<double>(key, defaultValue);

        public static void Set(string key, string value) => Set<string>(key, value);

        public static void Set(string key, bool value) => Set<bool>(key, value);

        public static void Set(string key, int value) => Set<int>(key, value);

        public static void Set(string key, long value) => Set<long>(key, value);

        public static void Set(string key, double value) => Set<double>(key, value);

        /// <summary>
        /// Xamarin.Essentials keeps preferences in the platform's own settings store, such as
        /// SharedPreferences on Android or NSUserDefaults on iOS, not in a file like this one.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Obdeno", "preferences.json");

        private static T Get<T>(string key, T defaultValue)
        {
            lock (Lock)
            {
                return Values().TryGetValue(key, out var token) ? token.ToObject<T>() : defaultValue;
            }
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        private static void Set<T>(string key, T value)
        {
            lock (Lock)
            {
                if (value == null)
                {
                    Values().Remove(key);
                }
                else
                {
                    Values()[key] = new JValue(value);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, _values.ToString(Formatting.Indented));
            }
        }

        private static JObject Values()
        {
            return _values ?? (_values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject());
        }
    }
}
