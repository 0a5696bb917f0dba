/*
 * Turns data API error bodies into exceptions and obtains the OAuth bearer token for data API
 * requests. GetDataApiAuthToken requests a token once with a client-credentials grant and caches
 * it in _oauthToken. ReauthHeaders clears that cache, fetches a fresh token and writes it into a
 * request's header dictionary, up to a fixed number of retries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Obdeno
{
    internal class DataApiResponseHandler : ResponseHandlerBase, IResponseHandler
    {
        private string _oauthToken;

        protected override async Task HandleErrorResponse(HttpContent httpContent)
        {
            var errorResult =
                DeserializeErrorResponse<OcapiErrorResponseDto>(await httpContent.ReadAsStringAsync());
            // Only these two fault types throw; a body without a fault, or with any other fault
            // type, makes this method return normally.
            if (errorResult?.Fault != null)
            {
                if (errorResult.Fault.Type.Equals("InvalidAccessTokenException"))
                {
                    throw new AuthException(errorResult.Fault.Message);
                }
                if (errorResult.Fault.Type.Equals("CustomObjectNotFoundException"))
                {
                    // Code 404 lets callers tell a missing custom object apart from other
                    // failures, as AddNotifyMeRequests does.
                    throw new OcapiApiException(errorResult.Fault.Message)
                    {
                        Code = 404
                    };
                }
            }
        }

        protected override void HandleSuccessResponse(HttpResponseHeaders responseHeaders)
        {
        }

        public async Task<bool> ReauthHeaders(IDictionary<string,object> headers, int retries)
        {
            const int retryLimit = 3;
            // Retries 0, 1 and 2 refresh the token and return true; 3 or more returns false
            // without touching headers.
            if (retries < retryLimit)
            {
                // Clearing the cache first forces GetDataApiAuthToken to post a new grant instead
                // of returning the rejected token.
                _oauthToken = null;
                var authToken = await GetDataApiAuthToken();
                headers["Authorization"] = "Bearer " + authToken;
                return true;
            }
            return false;
        }

        internal async Task<string> GetDataApiAuthToken()
        {
            if (_oauthToken == null)
            {
                var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "client_credentials")
                });
                var oauthUrl = StaticConfigurationManager.GetStaticValue("data_api_token_url") ?? "https://account.demandware.com/dwsso/oauth2/access_token";
                // The value is used as the Basic credential as is, with no encoding here, so the
                // configuration must already hold it encoded.
                var basicAuth = StaticConfigurationManager.GetStaticValue("ocapi_data_api_token");
                using var client = new HttpClient
                {
                    DefaultRequestHeaders =
                    {
                        Authorization = new AuthenticationHeaderValue("Basic", basicAuth)
                    }
                };
                // A failed call throws here instead of leaving whatever its body deserializes to.
                using var response = await client.PostAsync(oauthUrl, content);
                response.EnsureSuccessStatusCode();
                var oauthResponse = JsonConvert.DeserializeObject<OAuthTokenDto>(await response.Content
                    .ReadAsStringAsync());
                _oauthToken = oauthResponse.AccessToken;
            }
            return _oauthToken;
        }
    }
}
