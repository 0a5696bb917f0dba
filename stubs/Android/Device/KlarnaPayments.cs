// Stand-in for the Klarna In-App SDK's authorization (the app's IKlarnaPayServiceImp on Android).
using System;
using Obdeno;
using Xamarin.Forms;

namespace Android.DeviceServices
{
    /// <summary>
    /// Billing: authorization answers "not approved" through KlarnaPayService.FinishAuthorization,
    /// unless a test sets Approved (and AuthorizationToken) itself.
    /// </summary>
    public class KlarnaPayments : IKlarnaPayServiceImp
    {
        public static bool Approved { get; set; }

        public static string AuthorizationToken { get; set; }

        public void Authorize(KlarnaPaymentDto paymentDto)
        {
            var approved = Approved;
            var token = approved ? AuthorizationToken : null;
            Console.WriteLine($"[klarna] authorize {paymentDto.OrderAmount} {paymentDto.PurchaseCurrency}: {(approved ? "approved" : "not approved")}");
            Device.BeginInvokeOnMainThread(() => KlarnaPayService.FinishAuthorization(approved, token));
        }
    }
}
