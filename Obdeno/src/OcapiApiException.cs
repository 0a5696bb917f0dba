/*
 * API error that carries the service's fault type name, which the two flag properties compare
 * against to tell an already-used login from rejected credentials.
 */
namespace Obdeno
{
    public class OcapiApiException : ApiException
    {
        public const string INVALID_COUPON_CODE = "InvalidCouponCodeException";

        public OcapiApiException(string message)
            : base(message)
        {
        }

        public string ExceptionType { get; set; }

        public bool AccountExists => ExceptionType == "LoginAlreadyInUseException";

        public bool IsUsernameOrPasswordIncorrect => ExceptionType == "AuthenticationFailedException";
    }
}
