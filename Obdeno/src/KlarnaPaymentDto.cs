/*
 * Payment request body: purchase country, currency and locale, the two addresses, the order totals
 * and the lines, each mapped to Klarna's snake_case names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// Klarna payment data handed to the Klarna SDK for authorization.
    /// </summary>
    public class KlarnaPaymentDto
    {
        [JsonProperty("purchase_country")]
        public string PurchaseCountry { get; set; }

        [JsonProperty("purchase_currency")]
        public string PurchaseCurrency { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("billing_address")]
        public KlarnaAddressDto BillingAddress { get; set; }

        [JsonProperty("shipping_address")]
        public KlarnaAddressDto ShippingAddress { get; set; }

        /// <summary>
        /// Amounts are ints like the order lines' amounts; nothing here checks that OrderAmount
        /// equals the sum of the lines' TotalAmount.
        /// </summary>
        [JsonProperty("order_amount")]
        public int OrderAmount { get; set; }

        [JsonProperty("order_tax_amount")]
        public int OrderTaxAmount { get; set; }

        [JsonProperty("order_lines")]
        public IEnumerable<KlarnaOrderLineDto> OrderLines { get; set; }
    }
}
