using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI result of a several-products request, products/(id1,id2,...).
    /// </summary>
    public class OcapiProductsDto
    {
        public IEnumerable<OcapiProductDto> Data { get; set; }
    }
}
