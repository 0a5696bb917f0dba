using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI list of a customer's addresses.
    /// </summary>
    public class OcapiAddressesDto
    {
        public IEnumerable<OcapiAddressDto> Data { get; set; }
    }
}
