using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Promotions by id, kept in memory once read.
    /// </summary>
    public static class PromotionsManager
    {
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        private static readonly Dictionary<string, Promotion> _promotions = new Dictionary<string, Promotion>();

        /// <summary>
        /// Null when the promotion cannot be read. forceRefresh reads it from the server again.
        /// </summary>
        public static async Task<Promotion> GetPromotion(string id, bool forceRefresh)
        {
            if (!forceRefresh && _promotions.TryGetValue(id, out var promotion))
            {
                return promotion;
            }

            try
            {
                promotion = await OcapiApi.GetPromotion(id);
                _promotions[id] = promotion;
                return promotion;
            }
            catch (Exception e)
            {
                Logging.LogError("Error getting promotion " + id, e);
            }

            return null;
        }
    }
}
