/*
 * Returns related product codes for one product code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IRecommendationApi
    {
        Task<IEnumerable<string>> GetRelatedProductCodes(string productCode);
    }
}
