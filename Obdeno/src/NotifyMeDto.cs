using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// Notify-me requests of one site, inside the notify-me list JSON.
    /// </summary>
    public class NotifyMeDto
    {
        [JsonProperty("site")]
        public string Site { get; set; }
        [JsonProperty("customerNotifications")]
        public List<CustomerNotificationDto> CustomerNotifications { get; set; }
    }
}
