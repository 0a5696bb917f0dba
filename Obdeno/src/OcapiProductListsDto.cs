using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI list of a customer's product lists.
    /// </summary>
    public class OcapiProductListsDto
    {
        public IEnumerable<OcapiProductListDto> Data { get; set; }
    }
}
