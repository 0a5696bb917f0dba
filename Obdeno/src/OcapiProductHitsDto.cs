using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI product search result: hits, refinements and sorting options.
    /// </summary>
    public class OcapiProductHitsDto
    {
        public IEnumerable<ProductHitDto> Hits { get; set; }

        public IEnumerable<RefinementDto> Refinements { get; set; }

        [JsonProperty("sorting_options")]
        public IEnumerable<SortingOptionDto> SortingOptions { get; set; }

        /// <summary>
        /// A search refinement (filter) and its values.
        /// </summary>
        public class RefinementDto
        {
            public string Label { get; set; }

            [JsonProperty("attribute_id")]
            public string AttributeId { get; set; }

            public IEnumerable<RefinementValueDto> Values { get; set; }
        }

        /// <summary>
        /// A value a refinement can take.
        /// </summary>
        public class RefinementValueDto
        {
            public string Label { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// A sort order the search offers.
        /// </summary>
        public class SortingOptionDto
        {
            public string Label { get; set; }
            public string Id { get; set; }
        }
    }
}
