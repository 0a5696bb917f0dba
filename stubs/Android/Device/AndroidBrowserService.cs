// Stand-in for the Android head's browser service: opening a link in the phone's browser.
using System;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// Prints the address the browser would open.
    /// </summary>
    public class AndroidBrowserService : IBrowserService
    {
        public void OpenUrl(string url)
        {
            Console.WriteLine($"[browser] {url}");
        }
    }
}
