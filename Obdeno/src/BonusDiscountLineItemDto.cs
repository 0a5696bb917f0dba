using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI bonus discount line item (gift with purchase choices) of a basket.
    /// </summary>
    public class BonusDiscountLineItemDto
    {
        public string Id { get; set; }

        [JsonProperty("bonus_products")]
        public IEnumerable<BonusProductDto> BonusProducts { get; set; }

        /// <summary>
        /// A product that may be chosen as the bonus.
        /// </summary>
        public class BonusProductDto
        {
            [JsonProperty("product_id")]
            public string ProductId { get; set; }
        }
    }
}
