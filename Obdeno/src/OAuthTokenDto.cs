using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OAuth client-credentials token response for the OCAPI Data API.
    /// </summary>
    public class OAuthTokenDto
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
