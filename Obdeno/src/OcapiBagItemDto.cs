using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// Request body entry for adding a product item to an OCAPI basket.
    /// </summary>
    public class OcapiBagItemDto
    {
        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("shipment_id")]
        public string ShipmentId { get; set; }

        [JsonProperty("c_fromStoreId")]
        public string FromStoreId { get; set; }

        [JsonProperty("bonus_discount_line_item_id")]
        public string BonusDiscountLineItemId { get; set; }
    }
}
