/*
 * Static facade forwarding native payment setup, payment requests and the CanPay and
 * payment-method-id queries to the INativePayService resolved from the container on each access.
 */
namespace Obdeno

{
    public static class NativePayService
    {
        private static INativePayService NativePayServiceImp => AppContainer.Resolve<INativePayService>();

        public static async System.Threading.Tasks.Task Initialize()
            => await NativePayServiceImp.Initialize();

        public static async System.Threading.Tasks.Task<PaymentRequestResult> RequestPayment()
            => await NativePayServiceImp.RequestPayment();

        public static bool CanPay => NativePayServiceImp.CanPay;

        public static string PaymentMethodId => NativePayServiceImp.PaymentMethodId;
    }
}
