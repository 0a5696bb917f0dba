/*
 * Why authentication was requested; each value carries the localization key of its prompt message.
 */
namespace Obdeno
{
    public enum AuthenticationContext
    {
        [LocalizationKey("AuthenticationMessage")]
        Unspecified,
        [LocalizationKey("CheckoutAuthenticationMessage")]
        Checkout
    }
}
