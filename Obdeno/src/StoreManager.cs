using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Stores and their stock for pick up in store.
    /// </summary>
    public static class StoreManager
    {
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private static IOcapiExApi OcapiExApi => AppContainer.Resolve<IOcapiExApi>();

        /// <summary>
        /// Stores near the device's location that stock the SKU; empty without a location.
        /// </summary>
        public static async Task<IEnumerable<Store>> GetStoresForItem(string skuCode)
        {
            return (await OcapiExApi.GetStores(skuCode)).Where(s => s.Qty > 0).ToList();
        }

        /// <summary>
        /// The store with its stock of the SKU in Qty; null when the store has no stock record.
        /// </summary>
        public static async Task<Store> GetStoreStock(string storeId, string skuCode)
        {
            return await OcapiExApi.GetStoreStock(storeId, skuCode);
        }

        public static async Task<Store> GetStore(string storeId)
        {
            return await OcapiApi.GetStore(storeId);
        }
    }
}
