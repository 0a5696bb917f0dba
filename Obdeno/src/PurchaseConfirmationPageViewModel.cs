/*
 * Backs the purchase confirmation page for a completed CheckoutOrder, formatting its item count,
 * the points earned and the delivery date. OrderTask gives the caller the next step: null when the
 * user continues shopping or the page is popped, or an Order built from the checkout data when
 * order details are requested.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class PurchaseConfirmationPageViewModel : CheckoutPageViewModelBase
    {
        private readonly CheckoutOrder _order;

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        protected override string ScreenName => "Purchase Confirmation";

        public ICommand ContinueShoppingCommand => new Command(ContinueShopping);
        public ICommand OrderDetailsCommand => new Command(OrderDetails);

        private readonly TaskCompletionSource<Order> _orderTaskSource = new TaskCompletionSource<Order>();

        public PurchaseConfirmationPageViewModel(CheckoutOrder order)
        {
            _order = order;
        }

        public string CountText
        {
            get
            {
                var countNumber = _order.ProductCount;
                // Example: 1 gives "1 Item" and 3 gives "3 Items"; the plural is formed by
                // appending "s" to the localized word.
                var suffix = countNumber == 1 ? "" : "s";
                return string.Format("{0} {1}{2}", countNumber, Localized["Item"], suffix);
            }
        }

        public Task<Order> OrderTask => _orderTaskSource.Task;

        /// <summary>
        /// Points are the order total rounded down; a total of 49.99 reports 49.
        /// </summary>
        public string YouveEarnedText => string.Format("{0} {1} {2}", Localized["YouveEarned"], Math.Floor(Total), Localized["points"]);

        public decimal Total => _order.Total;

        public string OrderNo => _order.OrderNo;

        /// <summary>
        /// Full month name and two-digit day in the current culture, for example "March 05".
        /// </summary>
        public string DeliveryBy => _order.DeliveryBy.ToString("MMMM dd");

        public bool IsBopis => _order.IsBopis;

        private void ContinueShopping()
        {
            _orderTaskSource.TrySetResult(null);
        }

        protected internal override async Task OnPopped()
        {
            // If a button already completed the task, this null result is ignored.
            _orderTaskSource.TrySetResult(null);
            await base.OnPopped();
        }

        private void OrderDetails()
        {
            // Maps the checkout order to an Order with pending fulfilment status; missing order
            // items become an empty sequence.
            var order = new Order
            {
                CustomerOrderNumber = _order.OrderNo,
                FulfillmentStatus = new OrderStatus(OrderStatusEnum.PENDING),
                TaxTotal = _order.TaxTotal,
                NetTotal = _order.Total,
                SubTotal = _order.SubTotal,
                ShippingTotal = _order.ShippingTotal,
                OrderDate = _order.CreationDate,
                OrderItems = _order.OrderItems?.ToList() ?? Enumerable.Empty<OrderProduct>(),
                ShippingAddress = _order.ShippingAddress
            };

            // All order discounts are folded into the first item as a per-unit discount. Example:
            // discounts of 4 and 2 on an item with Unit 3 give 2 per unit.
            if (_order.OrderDiscounts.Any() && order.OrderItems.Any())
            {
                var discountsTotal = _order.OrderDiscounts.Sum(od => od.Amount);
                var orderProduct = order.OrderItems.FirstOrDefault();
                orderProduct.UnitOrderDiscount = discountsTotal / orderProduct.Unit;
            }

            _orderTaskSource.TrySetResult(order);
        }
    }
}
