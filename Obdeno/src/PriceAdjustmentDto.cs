using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI price adjustment of a basket, item, shipping item or order.
    /// </summary>
    public class PriceAdjustmentDto
    {
        [JsonProperty("promotion_id")]
        public string PromotionId { get; set; }

        public double Price { get; set; }

        [JsonProperty("coupon_code")]
        public string CouponCode { get; set; }

        [JsonProperty("applied_discount")]
        public AppliedDiscountDto AppliedDiscount { get; set; }

        [JsonProperty("item_text")]
        public string ItemText { get; set; }

        /// <summary>
        /// Kind of discount the adjustment applies, e.g. "bonus".
        /// </summary>
        public class AppliedDiscountDto
        {
            public string Type { get; set; }
        }
    }
}
