/*
 * Opens the platform share sheet through Xamarin.Essentials, passing the link as Uri and the text
 * as Title.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Obdeno
{
    public class ShareService : IShareService
    {
        public async Task Share(string text, string url)
        {
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
            {
                Uri = url,
                Title = text
            });
        }
    }
}
