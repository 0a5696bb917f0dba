// Stand-in for the Android head's platform service: connectivity, bundled assets, app version and system intents.
using System;
using System.IO;
using System.Reflection;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// Config files are the head's Assets folder beside the program; the version is the head
    /// assembly's. Intents the phone would start (mail, settings, store, clipboard) are printed.
    /// </summary>
    public class AndroidPlatform : IPlatform
    {
        /// <summary>
        /// Connectivity; the host turns it off and on (--network off, network on|off).
        /// </summary>
        public static bool InternetAvailable { get; set; } = true;

        /// <summary>
        /// The device's ANDROID_ID.
        /// </summary>
        public static string AndroidId { get; set; } = "5a7e0d1b2c3f4a96";

        public string DeviceId => AndroidId;

        public bool IsInternetAvailable => InternetAvailable;

        public void CopyToClipboard(string data)
        {
            Console.WriteLine($"[clipboard] {data}");
        }

        public void CreateEmail(string toAddress)
        {
            Console.WriteLine($"[email] new message to {toAddress}");
        }

        public string GetAppVersion()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(AndroidPlatform).Assembly).GetName().Version.ToString(3);
        }

        public void OpenApplicationsStore(string url)
        {
            Console.WriteLine($"[store] {url}");
        }

        public void OpenSettings()
        {
            Console.WriteLine("[settings] app settings");
        }

        public StreamReader GetConfigStream(string file)
        {
            return new StreamReader(Path.Combine(AppContext.BaseDirectory, "Assets", file));
        }
    }
}
