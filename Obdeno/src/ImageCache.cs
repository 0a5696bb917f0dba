/*
 * Gets an image's height at a requested width by loading it through IBitmapConverter. A return of
 * -1 means the URL was blank or the lookup failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdeno
{
    public class ImageCache
    {
        /// <summary>
        /// Lets at most six lookups run at once. Further callers wait in WaitAsync.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(6);

        public async Task<double> GetImageHeight(string url, double width)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return -1;
            }

            url = ImageUrlBuilder.AddImageUrlSizing(url, width, 0, false, true);

            try
            {
                await _semaphore.WaitAsync();
                // Spaces are encoded as %20 after the sizing is added.
                var cleanUrl = url.ReplaceWith(" ", "%20", StringComparison.InvariantCultureIgnoreCase);
                return await BitmapConverter.GetImageHeight(cleanUrl);
            }
            catch (Exception ex)
            {
                Logging.LogError("Error getting image height: " + url, ex);
            }
            finally
            {
                _semaphore.Release();
            }

            return -1;
        }

        private IBitmapConverter BitmapConverter => AppContainer.Resolve<IBitmapConverter>();
    }
}
