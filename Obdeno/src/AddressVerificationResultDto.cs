using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// SmartyStreets street-address candidate.
    /// </summary>
    public class AddressVerificationResultDto
    {
        public AnalysisDto Analysis { get; set; }
        public MetadataDto Metadata { get; set; }

        /// <summary>
        /// Delivery point validation of the candidate.
        /// </summary>
        public class AnalysisDto
        {
            [JsonProperty("dpv_match_code")]
            public string MatchCode { get; set; }
        }

        /// <summary>
        /// Record type of the candidate ("P" is a PO box).
        /// </summary>
        public class MetadataDto
        {
            [JsonProperty("record_type")]
            public string RecordType { get; set; }
        }
    }
}
