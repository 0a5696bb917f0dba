// Stand-in for the Microsoft App Center SDK: Analytics, writing each event to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Events are written as "[AppCenter] event: name {key=value, ...}" lines.
    /// </summary>
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.Error.WriteLine("[AppCenter] event: " + name + props);
        }
    }
}
