/*
 * Data calls: product sets for a product code, details for an order product with no return value,
 * customer deletion, and saving a notify-me request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IOcapiDataApi
    {
        Task<IEnumerable<ProductEnsemble>> GetProductSets(string productCode);
        Task GetOrderProductDetails(OrderProduct orderProduct);
        Task DeleteCustomer(string customerNumber);
        Task AddNotifyMeRequests(string email, string code);
    }
}
