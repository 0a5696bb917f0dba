using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI Data API custom object NotifyMeRequests of one email.
    /// </summary>
    public class NotifyMeRequestsDto
    {
        /// <summary>
        /// A string holding the NotifyMeListDto JSON.
        /// </summary>
        [JsonProperty("c_notifyMeList")]
        public string NotifyMeList { get; set; }

        [JsonProperty("key_property")]
        public string KeyProperty { get; set; }

        [JsonProperty("key_value_string")]
        public string KeyValueString { get; set; }

        [JsonProperty("object_type")]
        public string ObjectType { get; set; }
    }
}
