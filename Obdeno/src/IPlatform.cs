/*
 * Platform helpers: device ID, internet availability, clipboard, email composition, app version,
 * store and settings links, and a StreamReader for a named config file.
 */
using System.IO;

namespace Obdeno
{
    public interface IPlatform
    {
        string DeviceId { get; }
        bool IsInternetAvailable { get; }
        void CopyToClipboard(string data);
        void CreateEmail(string toAddress);
        string GetAppVersion();
        void OpenApplicationsStore(string url);
        void OpenSettings();
        StreamReader GetConfigStream(string file);
    }
}
