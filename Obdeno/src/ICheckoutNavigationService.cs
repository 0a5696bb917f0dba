/*
 * Checkout navigation contract. Most Present methods return a task that completes with what the
 * page produced, such as a payment, shipment, collect point, gift card or order, so callers await
 * the page and then use its value.
 */
using System;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface ICheckoutNavigationService
    {
        Task<PaymentResult> PresentPaymentMethodSheet();
        Task PresentCheckoutSheet();
        Task<PaymentRequestResult> PresentSecurityCodePage(Payment payment);
        Task<PaymentResult> PresentCreditCardPage(Payment payment);
        Task<Shipment> PresentShippingMethodPage();
        Task<Payment> PresentKlarnaPage();
        Task<CollectPoint> PresentCollectPointPage();
        /// <summary>
        /// Returns one Address together with an address collection, packed into a single tuple.
        /// </summary>
        Task<Tuple<Address, System.Collections.Generic.IEnumerable<Address>>> PresentBillingAddressPage();
        Task<PaymentMethod> PresentAddPaymentMethodPage();
        Task<bool> PresentSummaryPage();
        Task<Order> PresentPurchaseConfirmationPage(CheckoutOrder checkoutOrder);
        Task PresentOrderDetailsPage(Order order);        
		Task PresentApplyDiscountsPage();
		Task<GiftCard> PresentGiftCardPage();
		Task PopCurrentPage();
    }
}
