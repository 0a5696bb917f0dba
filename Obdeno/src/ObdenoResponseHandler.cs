/*
 * Replaces the Ocapi error handling. A bare "Unauthorized" body, or an error object named
 * AuthenticationError, becomes an AuthException, which sends HttpHelper into ReauthHeaders. Any
 * other error body throws nothing here and is left to the base status check.
 */
namespace Obdeno
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class ObdenoResponseHandler : OcapiResponseHandler
    {
        protected override async Task HandleErrorResponse(HttpContent httpContent)
        {
            var content = await httpContent.ReadAsStringAsync();
            if (content == "Unauthorized")
            {
                throw new AuthException(content);
            }

            var errorResponse = DeserializeErrorResponse<ObdenoErrorResponseDto>(content);
            if (errorResponse?.Name == "AuthenticationError")
            {
                throw new AuthException(errorResponse?.Message);
            }
        }
    }
}
