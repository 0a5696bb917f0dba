/*
 * Lists the payment method ids as constants and describes one available method, with its image,
 * name and flags.
 */
namespace Obdeno
{
    public class PaymentMethod
    {
        /// <summary>
        /// The constant names differ from their values, so compare ids only through these
        /// constants.
        /// </summary>
        public const string CREDIT_CARD = "CREDIT_CARD";
        public const string PAYPAL = "PayPal";
        public const string APPLE_PAY = "DW_APPLE_PAY";
        public const string GOOGLE_PAY = "DW_GOOGLE_PAY";
        public const string GIFT_CARD = "GIFT_CERTIFICATE";
        public const string KLARNA = "KLARNA_PAYMENTS";

        public string Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        public bool CanEdit { get; set; }
        public bool IsShippingRequired { get; set; }
        /// <summary>
        /// Uses ==, so a null Id just gives false.
        /// </summary>
        public bool IsNative => Id == APPLE_PAY || Id == GOOGLE_PAY;
    }
}
