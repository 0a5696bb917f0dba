/*
 * Drives checkout as a chain of modal pages. Most Present methods dismiss the current modal if
 * there is one, push a new page, and then await a task the page exposes, returning the user's
 * choice. ContinueToNext provides the shared pop-then-push step. PopCurrentPage pops only when a
 * modal can be popped, so the first page in the chain opens even when there is nothing to dismiss.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public class CheckoutNavigationService : ICheckoutNavigationService
    {
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public async Task<PaymentResult> PresentPaymentMethodSheet()
        {
            // The method returns only when the page completes its PaymentTask, not when the push
            // finishes.
            var paymentMethodPage = await ContinueToNext(() => new PaymentMethodPage());
            return await paymentMethodPage.PaymentTask;
        }

        public async Task PresentCheckoutSheet()
        {
            // No result is read from this page, so the call completes once the page has been
            // pushed.
            await ContinueToNext(() => new CheckOutPage());
        }

        public async Task<PaymentRequestResult> PresentSecurityCodePage(Payment payment)
        {
            // There is an explicit pop here, and ContinueToNext pops again if it can, so up to two
            // modals are removed before the security code page appears.
            await NavService.PopModalAsync(true);
            var securityCodePage = await ContinueToNext(() => new SecurityCodePage(payment));
            return await securityCodePage.PaymentTask;
        }

        public async Task<PaymentResult> PresentCreditCardPage(Payment payment)
        {
            var creditCardPage = await ContinueToNext(() => new CreditCardSheet(payment));
            return await creditCardPage.PaymentTask;
        }

        public async Task<Shipment> PresentShippingMethodPage()
        {
            var shippingMethodPage = await ContinueToNext(() => new ShippingMethodPage());
            return await shippingMethodPage.ShippingMethodTask;
        }

        public async Task<Payment> PresentKlarnaPage()
        {
            var klarnaPage = await ContinueToNext(() => new KlarnaPage());
            return await klarnaPage.KlarnaTask;
        }

        public async Task<CollectPoint> PresentCollectPointPage()
        {
            var page = await ContinueToNext(() => new CollectPointPage());
            return await page.CollectPointTask;
        }

        public async Task<Tuple<Address, IEnumerable<Address>>> PresentBillingAddressPage()
        {
            var billingAddressPage = await ContinueToNext(() => new BillingAddressPage());
            return await billingAddressPage.BillingAddressTask;
        }

        public async Task PopCurrentPage()
        {
            if (await NavService.CanPopModalAsync())
            {
                await NavService.PopModalAsync(true);
            }
        }

        public async Task<PaymentMethod> PresentAddPaymentMethodPage()
        {
            var addPaymentMethodPage = await ContinueToNext(() => new AddPaymentMethodPage());
            return await addPaymentMethodPage.PaymentTask;
        }

        public async Task<bool> PresentSummaryPage()
        {
            var summaryPage = await ContinueToNext(() => new CheckoutSummaryPage());
            return await summaryPage.ResultTask;
        }

        public async Task<Order> PresentPurchaseConfirmationPage(CheckoutOrder checkoutOrder)
        {
            var orderConfirmationPage = await ContinueToNext(() => new PurchaseConfirmationPage(checkoutOrder));
            return await orderConfirmationPage.OrderTask;
        }

        public async Task PresentOrderDetailsPage(Order order)
        {
            // The checkout modal is dismissed, and order details are shown through the navigation
            // service's own method rather than as another modal in the chain.
            await NavService.PopModalAsync(true);
            await NavService.PresentOrderDetailsPage(order);
        }

        public async Task PresentApplyDiscountsPage()
        {
            await ContinueToNext(() => new ApplyDiscountsPage());
        }

        public async Task<GiftCard> PresentGiftCardPage()
        {
            var giftCardPage = await ContinueToNext(()=> new GiftCardPage());
            return await giftCardPage.GiftCardTask;
        }

        /// <summary>
        /// Returns the pushed page instance so each caller can await that page's own result task;
        /// the factory lets the navigation service build the page.
        /// </summary>
        private async Task<T> ContinueToNext<T>(Func<T> createPage) where T : PageBase
        {
            await PopCurrentPage();
            return await NavService.CreateAndPushModalAsync(createPage, true);
        }
    }
}
