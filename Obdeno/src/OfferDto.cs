/*
 * JSON shapes for a coupon offer, which the coupon filtering and mapping read, and for a once-only
 * link record keyed by _id.
 */
using Newtonsoft.Json;
using System;

namespace Obdeno
{
    public class OfferDto
    {
        [JsonProperty("pos_code")]
        public string PosCode { get; set; }

        [JsonProperty("ecom_code")]
        public string EcomCode { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("cta")]
        public string Cta { get; set; }

        [JsonProperty("image_en")]
        public string ImageEn { get; set; }

        [JsonProperty("image_fr")]
        public string ImageFr { get; set; }
        
        /// <summary>
        /// Non-nullable dates: a missing key leaves DateTime.MinValue, which passes the start-date
        /// check in IsValidOffer.
        /// </summary>
        [JsonProperty("start_date")]
        public DateTime StartDate { get; set; }

        [JsonProperty("end_date")]
        public DateTime EndDate { get; set; }
    }

    [JsonObject]
    public class OnceOnlyLinkDto
    {
        [JsonProperty("_id")]
        public string Id { get; set; }
        /// <summary>
        /// Without JsonProperty, these keys bind by property name.
        /// </summary>
        public string Email { get; set; }
        public string LoyaltyCardNumber { get; set; }
        public string CustomerId { get; set; }
        public int Points { get; set; }
        public string Brand { get; set; }
    }
}
