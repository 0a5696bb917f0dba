// Stand-in for Xamarin.Essentials: Share, printing what would go to the share sheet.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Writes "[share] title: text uri" to standard output instead of opening a share sheet.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title}: {request.Text} {request.Uri}");
            return Task.CompletedTask;
        }
    }
}
