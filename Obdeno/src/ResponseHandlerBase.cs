/*
 * Shared response checks for the handlers. HandleResponse lets a subclass read the error body of
 * 400, 401 and 404 replies, then turns transport failures into exceptions. Otherwise it requires a
 * success status before passing the headers to the subclass.
 */
namespace Obdeno
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public abstract class ResponseHandlerBase
    {
        protected abstract Task HandleErrorResponse(HttpContent httpContent);
        protected abstract void HandleSuccessResponse(HttpResponseHeaders responseHeaders);

        /// <summary>
        /// Reads an error body; one that is not JSON (a gateway's text or HTML page) gives null and
        /// is left to the status check in HandleResponse.
        /// </summary>
        protected static T DeserializeErrorResponse<T>(string content) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public async Task HandleResponse(HttpResponseMessage responseMessage, Exception exception)
        {
            // Only these three statuses reach HandleErrorResponse, which may throw a more specific
            // exception first. Other error statuses fall through to EnsureSuccessStatusCode.
            if (responseMessage.StatusCode == HttpStatusCode.BadRequest
                || responseMessage.StatusCode == HttpStatusCode.Unauthorized
                || responseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                if (responseMessage.Content != null)
                {
                    await this.HandleErrorResponse(responseMessage.Content);
                }
            }

            if (exception != null)
            {
                var webException = exception as WebException;
                // Host lookup and connection failures become NetworkUnreachableException. The
                // UnknownHostException case is matched by type name alone.
                if (exception.GetType().Name == "UnknownHostException" || (webException != null && (webException.Status == WebExceptionStatus.ConnectFailure || webException.Status == WebExceptionStatus.NameResolutionFailure)))
                {
                    throw new NetworkUnreachableException(exception.Message, exception);
                }

                // Any other send or deserialization failure that RestClient caught is rethrown
                // here.
                throw exception;
            }

            // Throws for any non-2xx status left unhandled above, so HandleSuccessResponse only
            // sees successful replies.
            responseMessage.EnsureSuccessStatusCode();
            this.HandleSuccessResponse(responseMessage.Headers);
        }
    }
}
