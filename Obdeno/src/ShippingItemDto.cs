using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI shipping item of a basket, carrying the shipping discounts.
    /// </summary>
    public class ShippingItemDto
    {
        [JsonProperty("shipment_id")]
        public string ShipmentId { get; set; }

        [JsonProperty("price_adjustments")]
        public IEnumerable<PriceAdjustmentDto> PriceAdjustments { get; set; }
    }
}
