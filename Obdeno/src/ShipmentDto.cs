/*
 * Holds one OCAPI shipment as Newtonsoft.Json reads it, with each property bound to its wire name
 * through JsonProperty.
 */
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI shipment of a basket or order.
    /// </summary>
    public class ShipmentDto
    {
        [JsonProperty("shipment_id")]
        public string ShipmentId { get; set; }

        [JsonProperty("shipping_method")]
        public OcapiShippingMethodDto ShippingMethod { get; set; }

        /// <summary>
        /// The four collect-point fields are separate custom strings, and any of them may be null.
        /// </summary>
        [JsonProperty("c_collectPointId")]
        public string CollectPointId { get; set; }

        [JsonProperty("c_collectPointName")]
        public string CollectPointName { get; set; }

        [JsonProperty("c_collectPointNetwork")]
        public string CollectPointNetwork { get; set; }

        [JsonProperty("c_collectPointType")]
        public string CollectPointType { get; set; }

        /// <summary>
        /// Nullable, so an absent total stays null rather than zero, unlike the plain decimal in
        /// Shipment.ShippingTotal.
        /// </summary>
        [JsonProperty("shipping_total")]
        public decimal? ShippingTotal { get; set; }

        [JsonProperty("shipping_address")]
        public OcapiAddressDto ShippingAddress { get; set; }
    }
}
