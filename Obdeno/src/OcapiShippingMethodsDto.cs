/*
 * Deserialization shape for shipping-method data: a list of applicable methods with price,
 * promotions, arrival estimate and pickup flag, plus the default method's id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    class ShippingMethodsDto
    {
        /// <summary>
        /// JSON keys are snake_case and are mapped explicitly to each property.
        /// </summary>
        [JsonProperty("applicable_shipping_methods")]
        public IEnumerable<OcapiShippingMethodDto> ApplicableShippingMethods { get; set; }
        [JsonProperty("default_shipping_method_id")]
        public string DefaultShippingMethodId { get; set; }
    }

    public class OcapiShippingMethodDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// Price and StorePickupEnabled are non-nullable, so a missing key leaves 0 and false.
        /// </summary>
        [JsonProperty("price")]
        public Double Price { get; set; }
        [JsonProperty("shipping_promotions")]
        public IEnumerable<ShippingPromotionDto> ShippingPromotions { get; set; }
        [JsonProperty("c_estimatedArrivalTime")]
        public string EstimatedArrivalTime { get; set; }
        [JsonProperty("c_storePickupEnabled")]
        public Boolean StorePickupEnabled { get; set; }

    }
}
