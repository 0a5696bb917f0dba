using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI payment method, with the accepted cards for CREDIT_CARD.
    /// </summary>
    public class OcapiPaymentMethodDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<PaymentCardSpecDto> Cards { get; set; }

        /// <summary>
        /// An accepted card type with its number rules.
        /// </summary>
        public class PaymentCardSpecDto
        {
            [JsonProperty("card_type")]
            public string CardType { get; set; }

            public string Name { get; set; }

            [JsonProperty("number_lengths")]
            public IEnumerable<string> NumberLengths { get; set; }

            [JsonProperty("number_prefixes")]
            public IEnumerable<string> NumberPrefixes { get; set; }

            [JsonProperty("security_code_length")]
            public int SecurityCodeLength { get; set; }
        }
    }
}
