using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI coupon item of a basket.
    /// </summary>
    public class CouponItemDto
    {
        public string Code { get; set; }

        [JsonProperty("coupon_item_id")]
        public string CouponItemId { get; set; }

        [JsonProperty("status_code")]
        public string StatusCode { get; set; }
    }
}
