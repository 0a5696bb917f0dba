/*
 * Logs named Firebase events with object-valued parameters and sets the current screen name.
 */
using System.Collections.Generic;

namespace Obdeno
{
    public interface IFirebaseAnalytics
    {
        void LogEvent(string eventName, Dictionary<string, object> parameters);
        void SetScreenName(string name);
    }
}
