/*
 * JsonProperty attributes bind the snake_case keys; Quantity and Price have none and are matched
 * by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI product item of a basket or order.
    /// </summary>
    public class BasketItemDto
    {
        [JsonProperty("item_id")]
        public string ItemId { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("item_text")]
        public string ItemText { get; set; }

        /// <summary>
        /// Not nullable, so a missing key reads as 0.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Nullable: a missing price stays null instead of becoming 0.
        /// </summary>
        public double? Price { get; set; }

        [JsonProperty("c_fromStoreId")]
        public string FromStoreId { get; set; }

        /// <summary>
        /// A non-nullable bool, so a line without this key reads as not a gift card.
        /// </summary>
        [JsonProperty("c_isGiftCard")]
        public bool IsGiftCard { get; set; }

        [JsonProperty("shipment_id")]
        public string ShipmentId { get; set; }

        [JsonProperty("bonus_discount_line_item_id")]
        public string BonusDiscountLineItemId { get; set; }

        [JsonProperty("price_adjustments")]
        public IEnumerable<PriceAdjustmentDto> PriceAdjustments { get; set; }
    }
}
