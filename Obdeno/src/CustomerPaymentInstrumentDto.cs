using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI saved payment instrument (card) of a customer.
    /// </summary>
    public class CustomerPaymentInstrumentDto
    {
        [JsonProperty("payment_card")]
        public PaymentDto.PaymentCardDto PaymentCard { get; set; }

        [JsonProperty("payment_instrument_id")]
        public string PaymentInstrumentId { get; set; }

        [JsonProperty("payment_method_id")]
        public string PaymentMethodId { get; set; }
    }
}
