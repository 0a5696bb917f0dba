using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI payment instrument of an order.
    /// </summary>
    public class OrderPaymentDto
    {
        [JsonProperty("payment_method_id")]
        public string PaymentMethodId { get; set; }

        [JsonProperty("payment_instrument_id")]
        public string PaymentInstrumentId { get; set; }

        public decimal Amount { get; set; }
    }
}
