using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// Notify-me list JSON kept in the c_notifyMeList string of the NotifyMeRequests custom object.
    /// </summary>
    public class NotifyMeListDto
    {
        [JsonProperty("notifyMe")]
        public IEnumerable<NotifyMeDto> NotifyMe { get; set; }
    }
}
