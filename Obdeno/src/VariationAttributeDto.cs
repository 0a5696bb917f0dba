using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI variation attribute (color, size, drop) with its values.
    /// </summary>
    public class VariationAttributeDto
    {
        public string Id { get; set; }
        public IEnumerable<VariationAttributeValueDto> Values { get; set; }
    }
}
