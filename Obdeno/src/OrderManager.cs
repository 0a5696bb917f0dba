/*
 * Static facade over two API services that are resolved from AppContainer on each access: orders
 * load through the mobile API, and order product details go through the data API.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public static class OrderManager
    {
        private static IMobileApi MobileApi => AppContainer.Resolve<IMobileApi>();

        private static IOcapiDataApi DataApi => AppContainer.Resolve<IOcapiDataApi>();

        public static async Task<IEnumerable<Order>> GetOrders()
        {
            return await MobileApi.LoadOrders();
        }

        public static async Task GetOrderProductDetails(OrderProduct orderProduct)
        {
            await DataApi.GetOrderProductDetails(orderProduct);
        }
    }
}
