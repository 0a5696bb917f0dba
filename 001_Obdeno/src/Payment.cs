using System;
namespace Obdeno
{
    /// <summary>
    /// Payment on a bag or order; Name and Image are picked from PaymentMethodId, which must be set
    /// or these getters throw.
    /// </summary>
    public class Payment
    {
        public string CustomerPaymentId { get; set; }
        public string Id { get; set; }
        public string Name
        {
            get
            {
                if (PaymentMethodId.Equals("CREDIT_CARD"))
                {
                    // Shows the last four card digits; a number under four characters throws.
                    return PaymentCard?.Number?.Substring(PaymentCard.Number.Length - 4, 4) ?? string.Empty;
                }
                else if (PaymentMethodId.Equals("GIFT_CERTIFICATE"))
                {
                    // Gift card shows its localized label and amount.
                    return $"{LocalizationService.GetText("GiftCard")} - {MoneyHelper.FormatWithCurrency(Amount)}";
                }
                else if (PaymentMethodId.Equals("PayPal"))
                {
                    return "PayPal";
                }
                else if (PaymentMethodId.Equals("KLARNA_PAYMENTS"))
                {
                    return "Klarna";
                }

                return string.Empty;
            }
        }
        public decimal Amount { get; set; }
        public string PaymentMethodId { get; set; }
        public string Image
        {
            get
            {
                if (PaymentMethodId.Equals("DW_APPLE_PAY"))
                {
                    return "icon_apple_pay";
                }
                else if (PaymentMethodId.Equals("DW_GOOGLE_PAY"))
                {
                    return "icon_google";
                }
                else if (PaymentMethodId.Equals("PayPal"))
                {
                    return "icon_paypal";
                }
                else if (PaymentMethodId.Equals("KLARNA_PAYMENTS"))
                {
                    return "klarna";
                }
                else if (PaymentMethodId.Equals("CREDIT_CARD"))
                {
                    // Assumes PaymentCard is set for card payments; both "Master" and "MasterCard"
                    // get the same icon.
                    switch (PaymentCard.CardType)
                    {
                        case "Visa":
                            return "icon_visa";
                        case "Amex":
                            return "icon_american_express";
                        case "Discover":
                            return "icon_american_discover";
                        case "Master":
                        case "MasterCard":
                            return "icon_mastercard";
                        case "DinersClub":
                            return "icon_dinersclub";
                        case "JCB":
                            return "icon_jcb";
                        case "UnionPay":
                            return "icon_unionpay";
                        default:
                            return null;
                    }
                }

                return null;
            }
        }
        public bool IsExpired { get; set; }
        public string Token { get; set; }
        public CreditCard PaymentCard { get; set; }
        /// <summary>
        /// Apple Pay and Google Pay count as native wallet payments.
        /// </summary>
        public bool IsNative => PaymentMethodId.Equals("DW_APPLE_PAY") || PaymentMethodId.Equals("DW_GOOGLE_PAY");
        public GiftCard GiftCard { get; set; }
    }
}
