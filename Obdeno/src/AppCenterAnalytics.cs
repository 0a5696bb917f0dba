/*
 * Starts App Center with its Analytics and Crashes services, then forwards events and handled
 * exceptions to them, attaching the app's log file to crash and error reports.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Obdeno
{
    public class AppCenterAnalytics : IAppCenterAnalytics
    {
        public void Initialize()
        {
            // The start string pairs the iOS and Android keys so that one call serves both
            // platforms.
            var secret = $"ios={BrandApiKeys.AppCenterIOSSecret};android={BrandApiKeys.AppCenterAndroidSecret}";
            AppCenter.LogLevel = LogLevel.Error;
            AppCenter.Start(secret, typeof(Analytics), typeof(Crashes));

            Crashes.GetErrorAttachments = (report) =>
            {
                return GetLogFileAttachment();
            };
        }

        public void TrackEvent(string name, Dictionary<string, string> parameters)
        {
            Analytics.TrackEvent(name, parameters);
        }

        public void ReportException(Dictionary<string, string> parameters, Exception exception)
        {
            Crashes.TrackError(exception, parameters, GetLogFileAttachment());
        }

        /// <summary>
        /// Any failure while reading the logs yields an empty attachment array, so the caller gets
        /// no exception from this step.
        /// </summary>
        private static ErrorAttachmentLog[] GetLogFileAttachment()
        {
            try
            {
                string logs = Logging.ReadLogFile();
                return new[] { ErrorAttachmentLog.AttachmentWithText(logs, "log.txt") };
            }
            catch
            {
                return Array.Empty<ErrorAttachmentLog>();
            }
        }
    }
}
