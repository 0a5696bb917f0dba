using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Store stock search result (ocapiex searchStocks).
    /// </summary>
    public class StoreResultDto
    {
        public IEnumerable<OcapiStoreHitDto> Hits { get; set; }
    }
}
