// Stand-in for the Android head's bitmap service: decoding an image to learn its size.
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Obdeno;
using SkiaSharp;

namespace Android.DeviceServices
{
    /// <summary>
    /// Downloads the image and reads its height in pixels from the encoded header.
    /// </summary>
    public class AndroidBitmapConverter : IBitmapConverter
    {
        private static readonly HttpClient Http = new HttpClient();

        public async Task<int> GetImageHeight(string url)
        {
            var bytes = await Http.GetByteArrayAsync(url);
            using (var codec = SKCodec.Create(new MemoryStream(bytes)))
            {
                if (codec == null) throw new InvalidDataException($"Not an image: {url}");
                return codec.Info.Height;
            }
        }
    }
}
