/*
 * Holds a basket's payment instrument as sent to and read from OCAPI, with Newtonsoft mapping the
 * snake_case fields and the c_ custom fields for an encoded PIN, a gift card's balance and number,
 * and a PayPal token.
 */
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI payment instrument of a basket.
    /// </summary>
    public class PaymentDto
    {
        [JsonProperty("payment_method_id")]
        public string PaymentMethodId { get; set; }

        [JsonProperty("payment_instrument_id")]
        public string PaymentInstrumentId { get; set; }

        /// <summary>
        /// Without an attribute, Newtonsoft reads "amount" into this by case-insensitive name match
        /// but writes it out as "Amount".
        /// </summary>
        public decimal Amount { get; set; }

        [JsonProperty("payment_card")]
        public PaymentCardDto PaymentCard { get; set; }

        [JsonProperty("c_encodedPin")]
        public string EncodedPin { get; set; }

        [JsonProperty("c_giftcardBalance")]
        public string GiftCardBalance { get; set; }

        [JsonProperty("c_giftcardNumber")]
        public string GiftCardNumber { get; set; }

        [JsonProperty("c_paypalToken")]
        public string PaypalToken { get; set; }

        /// <summary>
        /// Masked card details of a payment instrument (also used by saved cards).
        /// </summary>
        public class PaymentCardDto
        {
            [JsonProperty("masked_number")]
            public string MaskedNumber { get; set; }

            [JsonProperty("card_type")]
            public string CardType { get; set; }

            [JsonProperty("expiration_month")]
            public int ExpirationMonth { get; set; }

            [JsonProperty("expiration_year")]
            public int ExpirationYear { get; set; }
        }
    }
}
