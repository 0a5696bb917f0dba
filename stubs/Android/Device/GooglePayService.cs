// Stand-in for Google Pay (the app's INativePayService on Android).
using System;
using System.Threading.Tasks;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// Billing: the device is not ready to pay and the payment sheet pays nothing, unless a test
    /// sets ReadyToPay and PaymentResult itself.
    /// </summary>
    public class GooglePayService : INativePayService
    {
        public static bool ReadyToPay { get; set; }

        /// <summary>
        /// What the payment sheet returns; the default has no payment, so it is not valid.
        /// </summary>
        public static PaymentRequestResult PaymentResult { get; set; }

        public bool CanPay { get; private set; }

        public string PaymentMethodId => "DW_GOOGLE_PAY";

        public Task Initialize()
        {
            CanPay = ReadyToPay;
            return Task.CompletedTask;
        }

        public Task<PaymentRequestResult> RequestPayment()
        {
            var result = PaymentResult;
            Console.WriteLine($"[google pay] payment sheet: {(result.IsValid ? "paid" : "not paid")}");
            return Task.FromResult(result);
        }
    }
}
