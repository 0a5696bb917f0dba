/*
 * Wraps HttpClient to send a RestRequest and deserialize the JSON reply into T. A failure while
 * sending or deserializing is returned, not thrown, as a RestResponse holding a synthetic 400
 * message and the exception; the response handler rethrows it.
 */
namespace Obdeno
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public class RestClient
    {
        private HttpClient _client;
        private string _userAgent;

        public RestClient()
        {
            _client = new HttpClient(new HttpClientHandler());
        }

        public string BaseUrl { get; set; }

        public void SetUserAgent(string agent)
        {
            _userAgent = agent;
        }

        public async Task<RestResponse<T>> SendAsync<T>(RestRequest request) where T : class
        {
            _client.DefaultRequestHeaders.Add("user-agent", _userAgent);

            var requestMessage = new HttpRequestMessage(request.Method, request.GetResourceUri(BaseUrl));

            foreach (var h in request.Headers)
            {
                if (h.Key == "Authorization")
                {
                    var authHeader = h.Value.ToString().Split(' ');
                    // The Authorization value is split on spaces into scheme and parameter, so
                    // "Bearer abc" gives the scheme Bearer and the parameter abc.
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue(authHeader[0], authHeader[1]);
                }
                else
                {
                    // Other headers are added without validation, using their ToString text.
                    requestMessage.Headers.TryAddWithoutValidation(h.Key, h.Value.ToString());
                }
            }

            // Content is attached to every request, GET included, and is typed as JSON even when
            // Body is null.
            requestMessage.Content = new StringContent(request.GetRequestBody(), Encoding.UTF8, "application/json");

            try
            {
                var responseMessage = await _client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
                var json = await responseMessage.Content.ReadAsStringAsync();

                try
                {
                    return new RestResponse<T>(responseMessage, JsonConvert.DeserializeObject<T>(json));
                }
                catch (Exception e)
                {
                    // The ApiException carries the raw body and the HTTP status code. The outer
                    // catch below turns it into a returned response.
                    throw new ApiException(json, e) { Code = (int)responseMessage.StatusCode };
                }
            }
            catch (Exception ex)
            {
                // The real response is dropped here, so the handler sees a 400 together with the
                // caught exception.
                return new RestResponse<T>(new HttpResponseMessage(HttpStatusCode.BadRequest), null, ex);
            }
        }
    }
}
