using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// JSON held in the basket's c_encryptedData: the Klarna session.
    /// </summary>
    public class KlarnaDto
    {
        public KlarnaSessionDto Klarna { get; set; }

        /// <summary>
        /// Klarna session id and client token.
        /// </summary>
        public class KlarnaSessionDto
        {
            [JsonProperty("session_id")]
            public string SessionId { get; set; }

            [JsonProperty("client_token")]
            public string ClientToken { get; set; }
        }
    }
}
