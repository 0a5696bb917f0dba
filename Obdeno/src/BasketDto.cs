/*
 * Newtonsoft.Json binds the snake_case keys to these properties through JsonProperty attributes;
 * properties without one are matched by name, ignoring case. The totals are nullable doubles, so a
 * key missing from the JSON stays null instead of reading as zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI basket document.
    /// </summary>
    public class BasketDto
    {
        [JsonProperty("basket_id")]
        public string BasketId { get; set; }

        [JsonProperty("order_price_adjustments")]
        public IEnumerable<PriceAdjustmentDto> OrderPriceAdjustments { get; set; }

        [JsonProperty("product_items")]
        public IEnumerable<BasketItemDto> ProductItems { get; set; }

        [JsonProperty("coupon_items")]
        public IEnumerable<CouponItemDto> CouponItems { get; set; }

        [JsonProperty("payment_instruments")]
        public IEnumerable<PaymentDto> PaymentInstruments { get; set; }

        [JsonProperty("bonus_discount_line_items")]
        public IEnumerable<BonusDiscountLineItemDto> BonusDiscountLineItems { get; set; }

        /// <summary>
        /// Nullable, so a total the document omits is null rather than 0 and can be told apart from
        /// a real zero.
        /// </summary>
        [JsonProperty("order_total")]
        public double? OrderTotal { get; set; }

        [JsonProperty("product_total")]
        public double? ProductTotal { get; set; }

        [JsonProperty("shipping_total")]
        public double? ShippingTotal { get; set; }

        [JsonProperty("tax_total")]
        public double? TaxTotal { get; set; }

        [JsonProperty("merchandize_total_tax")]
        public double? MerchandizeTotalTax { get; set; }

        /// <summary>
        /// No attribute: Newtonsoft matches the key "shipments" to this property by name, ignoring
        /// case.
        /// </summary>
        public IEnumerable<ShipmentDto> Shipments { get; set; }

        [JsonProperty("shipping_items")]
        public IEnumerable<ShippingItemDto> ShippingItems { get; set; }

        [JsonProperty("billing_address")]
        public OcapiAddressDto BillingAddress { get; set; }

        [JsonProperty("customer_info")]
        public CustomerInfoDto CustomerInfo { get; set; }

        /// <summary>
        /// A string holding JSON; KlarnaDto reads the Klarna session from it.
        /// </summary>
        [JsonProperty("c_encryptedData")]
        public string EncryptedData { get; set; }

        /// <summary>
        /// Only the attribute links this property to its JSON key, so renaming the property keeps
        /// the mapping, but changing the string breaks it.
        /// </summary>
        [JsonProperty("c_obdeno_platformType")]
        public string GuesssPlatformType { get; set; }

        [JsonProperty("c_obdeno_phoneNumber")]
        public string GuesssPhoneNumber { get; set; }

        /// <summary>
        /// Customer information attached to the basket.
        /// </summary>
        public class CustomerInfoDto
        {
            /// <summary>
            /// Matched by name to the "email" key, since there is no attribute.
            /// </summary>
            public string Email { get; set; }
        }
    }
}
