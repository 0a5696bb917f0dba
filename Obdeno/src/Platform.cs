using System.IO;

namespace Obdeno
{
    /// <summary>
    /// Static facade over the registered IPlatform. Inside Xamarin.Forms elements (App) the bare
    /// name binds to Element.Platform, so such code writes Obdeno.Platform.
    /// </summary>
    public static class Platform
    {
        private static IPlatform PlatformImp => AppContainer.Resolve<IPlatform>();

        public static bool IsInternetAvailable => PlatformImp.IsInternetAvailable;

        public static string DeviceId => PlatformImp.DeviceId;

        public static string GetAppVersion() => PlatformImp.GetAppVersion();

        public static void CreateEmail(string to) => PlatformImp.CreateEmail(to);

        public static void OpenSettings() => PlatformImp.OpenSettings();

        public static StreamReader GetConfigStream(string fileName) => PlatformImp.GetConfigStream(fileName);
    }
}
