// Stand-in for the Microsoft App Center SDK: start-up and log level.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the given services; nothing is sent anywhere, reports go to standard error.
    /// </summary>
    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("[AppCenter] started: " + string.Join(", ", services.Select(s => s.Name)));
            if (services.Contains(typeof(Crashes.Crashes)))
            {
                AppDomain.CurrentDomain.UnhandledException += (s, e) => Crashes.Crashes.Report("crash", e.ExceptionObject as Exception, null, Crashes.Crashes.GetErrorAttachments?.Invoke(new Crashes.ErrorReport()));
            }
        }
    }
}
