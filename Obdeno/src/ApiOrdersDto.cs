using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Mobile API order history page.
    /// </summary>
    public class ApiOrdersDto
    {
        public IEnumerable<ApiOrderDto> Items { get; set; }
        public int Count { get; set; }
    }
}
