/*
 * Response handler that adds nothing to the base checks: error bodies and success headers are
 * ignored, so only a failed status or a transport error throws.
 */
namespace Obdeno
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public class DefaultResponseHandler : ResponseHandlerBase, IResponseHandler
    {
        protected override async Task HandleErrorResponse(HttpContent httpContent)
        {
        }

        protected override void HandleSuccessResponse(HttpResponseHeaders responseHeaders)
        {
        }

        public async Task<bool> ReauthHeaders(IDictionary<string, object> headers, int retries)
        {
            // Returning true tells HttpHelper.ExecuteRequest to rebuild and resend the request
            // after an AuthException, with the headers unchanged.
            return true;
        }
    }
}
