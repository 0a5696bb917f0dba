/*
 * Asynchronously obtains the height of the image at a given URL.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IBitmapConverter
    {
        Task<int> GetImageHeight(string url);
    }
}
