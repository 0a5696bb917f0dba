/*
 * Sends one REST call and returns its body deserialized as T, retrying while the response handler
 * can repair authentication. Each attempt builds a fresh RestRequest from the caller's arguments
 * and a fresh RestClient carrying the app's user agent. It sends the request and passes the raw
 * response to the handler, which throws on errors. An AuthException raised by the handler goes to
 * the handler's ReauthHeaders, which may edit the shared headers dictionary before the next
 * attempt rebuilds the request from it.
 */
namespace Obdeno
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public static class HttpHelper
    {
        public static async Task<T> ExecuteRequest<T>(
            string baseUrl,
            string resource,
            HttpMethod method = null,
            object body = null,
            IDictionary<string, object> headers = null,
            IResponseHandler responseHandler = null)
            where T : class
        {
            // Only the part before '?' is logged, so query parameters, such as the credentials
            // SmartyStreetsApi puts in its query string, stay out of the log.
            Logging.LogDebug($"{DateTime.Now.ToString("[HH:mm:ss.fff]")} * Requesting {resource?.Split('?')[0]}");

            if (responseHandler == null)
            {
                responseHandler = new DefaultResponseHandler();
            }

            var retriesCount = 0;
            // The loop ends when a request returns, when anything other than AuthException is
            // thrown, or when ReauthHeaders returns false and the AuthException is rethrown.
            while (true)
            {
                try
                {
                    // The request is rebuilt inside the loop so that headers changed by
                    // ReauthHeaders are copied into the next attempt.
                    var request = CreateRequest(resource, method, body, headers);
                    return await ExecuteRequestInternal<T>(baseUrl, request, responseHandler);
                }
                catch (AuthException)
                {
                    Logging.Log($"AuthException retries {retriesCount}");
                    // The count passed is the number of earlier auth failures: 0 on the first
                    // AuthException, 1 on the second, and so on.
                    if (!await responseHandler.ReauthHeaders(headers, retriesCount++))
                    {
                        throw;
                    }
                }
            }
        }

        private static RestClient CreateClient(string baseUrl)
        {
            var restClient = new RestClient { BaseUrl = baseUrl };
            // The user agent is the app name followed by a space and the app version.
            var userAgent = $"{BrandStrings.AppName} {Platform.GetAppVersion()}";
            restClient.SetUserAgent(userAgent);
            return restClient;
        }

        private static async Task<RestResponse<T>> ExecuteRequest<T>(RestRequest request, RestClient restClient, IResponseHandler responseHandler)
            where T : class
        {
            var response = await restClient.SendAsync<T>(request);
            await responseHandler.HandleResponse(response.HttpResponseMessage, response.Exception);
            return response;
        }

        private static async Task<T> ExecuteRequestInternal<T>(string baseUrl, RestRequest request, IResponseHandler responseHandler)
            where T : class
        {
            var response = await ExecuteRequest<T>(baseUrl, request, responseHandler);
            // The handler has already thrown on error replies, so a null here means the reply body
            // was empty or the JSON literal null.
            return response?.Content;
        }

        /// <summary>
        /// This overload takes a base URL and creates a new client for each call, then delegates to
        /// the overload that takes a client.
        /// </summary>
        private static async Task<RestResponse<T>> ExecuteRequest<T>(string baseUrl, RestRequest request, IResponseHandler responseHandler)
            where T : class
        {
            var client = CreateClient(baseUrl);
            return await ExecuteRequest<T>(request, client, responseHandler);
        }

        private static RestRequest CreateRequest(
            string resource,
            HttpMethod method = null,
            object body = null,
            IDictionary<string, object> headers = null)
        {
            // A null method defaults to GET. The body object is kept as is and serialized to JSON
            // only when RestClient sends it.
            var request = new RestRequest(resource, method ?? HttpMethod.Get) { Body = body };

            if (headers != null)
            {
                foreach (var h in headers)
                {
                    request.AddHeader(h.Key, h.Value);
                }
            }

            return request;
        }
    }
}
