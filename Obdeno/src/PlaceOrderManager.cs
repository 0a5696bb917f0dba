using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Turns the checked-out bag into an order: puts the bag's payment on the server bag, places
    /// the order, and after a successful order starts a fresh bag.
    /// </summary>
    public static class PlaceOrderManager
    {
        private static BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        /// <summary>
        /// A card pays the amount left after gift cards and sends its security code with the order;
        /// Klarna authorizes the payment its session already put on the bag. An order the server
        /// refuses comes back with Errors and the bag is kept. Server faults reach the caller.
        /// </summary>
        public static async Task<CheckoutOrder> PlaceOrder()
        {
            var bagId = BagMgr.MyBag.BagId;
            var payment = BagMgr.MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD);
            string securityCode = null;

            if (payment?.PaymentMethodId == PaymentMethod.KLARNA)
            {
                await OcapiApi.AuthorizeKlarnaPayment(payment, bagId);
            }
            else if (payment != null)
            {
                await BagMgr.ClearPayments();
                await OcapiApi.AddPayment(payment, bagId, BagMgr.PaymentAmount);
                securityCode = payment.PaymentCard?.SecurityCode;
            }

            var items = BagMgr.MyBag.Items.ToList();
            var order = await OcapiApi.PlaceOrder(bagId, string.IsNullOrEmpty(securityCode) ? null : securityCode);

            if (!order.Errors.Any())
            {
                AnalyticsTracker.TrackPurchase(order, items);
                await StartNewBag();
            }

            return order;
        }

        /// <summary>
        /// The order used up the server bag; the app's bag drops its items and payments and takes
        /// the new server bag. A failure here is only logged, since the order itself was placed.
        /// </summary>
        private static async Task StartNewBag()
        {
            try
            {
                var newBag = await BagMgr.GetServerBag();
                BagMgr.MyBag.Payments.Clear();
                BagMgr.MyBag.BagId = newBag.BagId;
                await BagMgr.UpdateBag(newBag);

                MessagingCenter.Send(BagMgr, Messages.BAG_CHANGED_EVENT);
            }
            catch (Exception e)
            {
                Logging.LogError("Error starting a new bag after the order", e);
            }
        }
    }
}
