/*
 * Analytics contract with an Initialize call, named events with optional string parameters, and
 * exception reports with context parameters.
 */
using System;
using System.Collections.Generic;

namespace Obdeno
{
    public interface IAppCenterAnalytics
    {
        void Initialize();
        void TrackEvent(string name, Dictionary<string, string> parameters = null);
        void ReportException(Dictionary<string, string> parameters, Exception exception);
    }
}
