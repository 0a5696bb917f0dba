using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI order document.
    /// </summary>
    public class OcapiOrderDto
    {
        [JsonProperty("order_no")]
        public string OrderNo { get; set; }

        [JsonProperty("order_total")]
        public double OrderTotal { get; set; }

        [JsonProperty("product_sub_total")]
        public double ProductSubTotal { get; set; }

        [JsonProperty("tax_total")]
        public double TaxTotal { get; set; }

        [JsonProperty("shipping_total")]
        public double ShippingTotal { get; set; }

        [JsonProperty("payment_instruments")]
        public IEnumerable<OrderPaymentDto> PaymentInstruments { get; set; }

        /// <summary>
        /// No JsonProperty; this property is matched to its key by name.
        /// </summary>
        public IEnumerable<ShipmentDto> Shipments { get; set; }

        [JsonProperty("product_items")]
        public IEnumerable<BasketItemDto> ProductItems { get; set; }

        /// <summary>
        /// The offset or kind kept on this DateTime depends on the serializer's date handling
        /// settings.
        /// </summary>
        [JsonProperty("creation_date")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("order_price_adjustments")]
        public IEnumerable<PriceAdjustmentDto> OrderPriceAdjustments { get; set; }

        /// <summary>
        /// Server messages about the order arrive under "_flash"; this property stays null when
        /// that key is absent.
        /// </summary>
        [JsonProperty("_flash")]
        public IEnumerable<FlashDto> Flash { get; set; }

        /// <summary>
        /// A problem the server reports about the placed order.
        /// </summary>
        public class FlashDto
        {
            public string Type { get; set; }
            public string Message { get; set; }
        }
    }
}
