using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI list of a customer's saved payment instruments.
    /// </summary>
    public class CustomerPaymentInstrumentsDto
    {
        public IEnumerable<CustomerPaymentInstrumentDto> Data { get; set; }
    }
}
