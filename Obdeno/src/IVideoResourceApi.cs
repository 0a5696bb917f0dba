/*
 * Fetches the video resource spec for a style ID.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IVideoResourceApi
    {
        Task<ProductVideoResourceDto> GetVideoResourceSpec(string styleId);
    }
}
