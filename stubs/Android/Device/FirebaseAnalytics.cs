// Stand-in for Firebase Analytics (the app's IFirebaseAnalytics on Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// Prints each event as "[analytics] name k=v ..." instead of sending it.
    /// </summary>
    public class FirebaseAnalytics : IFirebaseAnalytics
    {
        public void LogEvent(string eventName, Dictionary<string, object> parameters)
        {
            var values = (parameters ?? new Dictionary<string, object>()).Select(p => $"{p.Key}={Format(p.Value)}");
            Console.WriteLine(string.Join(" ", new[] { "[analytics]", eventName }.Concat(values)));
        }

        public void SetScreenName(string name)
        {
            Console.WriteLine($"[analytics] screen_view screen_name={name}");
        }

        private static string Format(object value)
        {
            return value == null || value is string || value.GetType().IsPrimitive || value is decimal
                ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
                : JsonConvert.SerializeObject(value);
        }
    }
}
