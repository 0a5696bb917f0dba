using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI list of a customer's baskets.
    /// </summary>
    public class BasketsDto
    {
        public int Total { get; set; }
        public IEnumerable<BasketDto> Baskets { get; set; }
    }
}
