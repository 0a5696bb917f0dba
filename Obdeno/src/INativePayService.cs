/*
 * Native payment contract: Initialize, a CanPay check, RequestPayment, and the payment method ID.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface INativePayService
    {
        Task<PaymentRequestResult> RequestPayment();
        Task Initialize();
        bool CanPay { get; }
        string PaymentMethodId { get; }
    }
}
