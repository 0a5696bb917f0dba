/*
 * Interprets Ocapi responses. On an error status, a JSON fault object is mapped by its type to a
 * specific exception; on success, the bearer token in the Authorization response header is kept in
 * JWTToken. ReauthHeaders is the recovery path HttpHelper calls after an AuthException: it
 * refreshes the stored user's token and writes it into the caller's headers, so the next attempt
 * carries it.
 */
namespace Obdeno
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    public class OcapiResponseHandler : ResponseHandlerBase, IResponseHandler
    {
        /// <summary>
        /// Resolved from the container on each access rather than cached.
        /// </summary>
        private static UserManager UserMgr => AppContainer.Resolve<UserManager>();

        public string JWTToken { get; private set; }

        protected override async Task HandleErrorResponse(HttpContent httpContent)
        {
            var content = await httpContent.ReadAsStringAsync();
            var errorResponse = DeserializeErrorResponse<OcapiErrorResponseDto>(content);
            // A body that is not a fault object throws nothing here, leaving the status check in
            // HandleResponse to raise the HTTP error.
            if (errorResponse?.Fault != null)
            {
                // An expired token becomes AuthException, the only exception type here that leads
                // HttpHelper to retry.
                if (errorResponse.Fault.Type.Equals("ExpiredTokenException"))
                {
                    throw new AuthException(errorResponse.Fault.Message);
                }

                if (errorResponse.Fault.Type.Equals(OcapiApiException.INVALID_COUPON_CODE))
                {
                    throw new OcapiApiException(errorResponse.Fault.Message)
                    {
                        ExceptionType = errorResponse.Fault.Type,
                    };
                }

                if (errorResponse.Fault.Type.Equals("ProductItemNotAvailableException"))
                {
                    // The fault's quantity argument is cast to int and passed along with the
                    // message.
                    throw new ProductNotAvailableException(errorResponse.Fault.Message, (int)errorResponse.Fault.Arguments.Quantity);
                }

                if (errorResponse.Fault.Type.Equals("ProductNotFoundException"))
                {
                    throw new ProductNotFoundException(errorResponse.Fault.Message);
                }

                // Every other fault type lands here, with the status message appended after a
                // comma and the fault type kept for callers to test.
                throw new OcapiApiException($"{errorResponse.Fault.Message}, {errorResponse.Fault.Arguments?.StatusMessage}") { ExceptionType = errorResponse.Fault.Type };
            }
        }

        protected override void HandleSuccessResponse(HttpResponseHeaders responseHeaders)
        {
            // cache jwt token
            if (responseHeaders.TryGetValues("Authorization", out var authHeaders))
            {
                string tokenString = authHeaders.FirstOrDefault();

                int startPosition = "Bearer ".Length;
                // Strips the "Bearer " prefix, so "Bearer abc" stores "abc". Only the first
                // Authorization value is used.
                JWTToken = tokenString.Substring(startPosition, tokenString.Length - startPosition);
            }
        }

        public async Task<bool> ReauthHeaders(IDictionary<string, object> headers, int retries)
        {
            // retries counts earlier failures, so refreshes are tried at 0, 1 and 2. At the fourth
            // AuthException the user is logged out and the exception propagates.
            if (retries > 2)
            {
                await UserMgr.Logout();
                return false;
            }

            Logging.Log("AuthException refreshing token");

            var user = await UserMgr.GetUser(false);
            if (user != null)
            {
                user = await UserMgr.RefreshToken(user);
                if (user != null)
                {
                    // Overwrites the entry in the caller's dictionary, which HttpHelper reuses to
                    // build the next request. A missing user or a failed refresh returns false and
                    // ends the retries.
                    headers["Authorization"] = $"Bearer {user.Token}";
                    return true;
                }
            }

            return false;
        }
    }
}
