/*
 * Represents one payment. Its display name, icon and native flag are all derived from
 * PaymentMethodId, matched against the PaymentMethod constants, and card details come from
 * PaymentCard.
 */
using System;
namespace Obdeno
{
    public class Payment
    {
        public string CustomerPaymentId { get; set; }
        public string Id { get; set; }
        public string Name
        {
            get
            {
                // Matching is exact and case-sensitive. PaymentMethodId must be non-null because
                // Equals is called on it.
                if (PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
                {
                    // Takes the last four characters, so "4111111111111111" gives "1111". A null
                    // card or number gives an empty string, but a non-null number must have at
                    // least four characters.
                    return PaymentCard?.Number?.Substring(PaymentCard.Number.Length - 4, 4) ?? string.Empty;
                }
                else if (PaymentMethodId.Equals(PaymentMethod.GIFT_CARD))
                {
                    // Combines the localized gift card label with the formatted Amount.
                    return $"{LocalizationService.GetText("GiftCard")} - {MoneyHelper.FormatWithCurrency(Amount)}";
                }
                else if (PaymentMethodId.Equals(PaymentMethod.PAYPAL))
                {
                    return "PayPal";
                }
                else if (PaymentMethodId.Equals(PaymentMethod.KLARNA))
                {
                    return "Klarna";
                }

                // Any other id, including the two native wallet ids, gets an empty name.
                return string.Empty;
            }
        }
        public decimal Amount { get; set; }
        public string PaymentMethodId { get; set; }
        public string Image
        {
            get
            {
                if (PaymentMethodId.Equals(PaymentMethod.APPLE_PAY))
                {
                    return Images.ICON_APPLE_PAY;
                }
                else if (PaymentMethodId.Equals(PaymentMethod.GOOGLE_PAY))
                {
                    return Images.ICON_GOOGLE;
                }
                else if (PaymentMethodId.Equals(PaymentMethod.PAYPAL))
                {
                    return Images.ICON_PAYPAL;
                }
                else if (PaymentMethodId.Equals(PaymentMethod.KLARNA))
                {
                    return Images.KLARNA;
                }
                else if (PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
                {
                    // PaymentCard must be set for card payments. CardType has to match one of the
                    // exact strings below; two spellings share one icon, and an unknown type gives
                    // null.
                    switch (PaymentCard.CardType)
                    {
                        case "Visa":
                            return Images.ICON_VISA;
                        case "Amex":
                            return Images.ICON_AMERICAN_EXPRESS;
                        case "Discover":
                            return Images.ICON_AMERICAN_DISCOVER;
                        case "Master":
                        case "MasterCard":
                            return Images.ICON_MASTERCARD;
                        case "DinersClub":
                            return Images.ICON_DINERSCLUB;
                        case "JCB":
                            return Images.ICON_JCB;
                        case "UnionPay":
                            return Images.ICON_UNIONPAY;
                        default:
                            return null;
                    }
                }

                // Gift card payments and unrecognised ids have no icon.
                return null;
            }
        }
        public bool IsExpired { get; set; }
        public string Token { get; set; }
        public CreditCard PaymentCard { get; set; }
        /// <summary>
        /// Calls Equals on PaymentMethodId, so unlike PaymentMethod.IsNative, which uses ==, it
        /// needs a non-null id.
        /// </summary>
        public bool IsNative => PaymentMethodId.Equals(PaymentMethod.APPLE_PAY) || PaymentMethodId.Equals(PaymentMethod.GOOGLE_PAY);
        public GiftCard GiftCard { get; set; }
    }
}
