/*
 * Finds collect points either near a latitude and longitude or for a zip code, through two
 * overloads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IHubBoxApi
    {
        Task<IEnumerable<CollectPoint>> GetCollectPoints(double latitude, double longitude);
        Task<IEnumerable<CollectPoint>> GetCollectPoints(string zipCode);
    }
}
