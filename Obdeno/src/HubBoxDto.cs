using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// HubBox nearest collect points result.
    /// </summary>
    public class HubBoxDto
    {
        [JsonProperty("_embedded")]
        public EmbeddedDto Embedded { get; set; }

        /// <summary>
        /// The collect points found.
        /// </summary>
        public class EmbeddedDto
        {
            public IEnumerable<CollectPointDto> CollectPoints { get; set; }
        }

        /// <summary>
        /// A collect point with its network, type and address.
        /// </summary>
        public class CollectPointDto
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public MetaDto Meta { get; set; }
            public CollectPointAddressDto Address { get; set; }
        }

        /// <summary>
        /// Network and type of a collect point.
        /// </summary>
        public class MetaDto
        {
            public string Network { get; set; }
            public string Type { get; set; }
        }

        /// <summary>
        /// Address of a collect point.
        /// </summary>
        public class CollectPointAddressDto
        {
            public string Street1 { get; set; }
            public string Street2 { get; set; }
            public string City { get; set; }
            public string Region { get; set; }
            public string PostCode { get; set; }
        }
    }
}
