using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI payment methods applicable to a basket.
    /// </summary>
    public class PaymentMethodsDto
    {
        [JsonProperty("applicable_payment_methods")]
        public IEnumerable<OcapiPaymentMethodDto> ApplicablePaymentMethods { get; set; }
    }
}
