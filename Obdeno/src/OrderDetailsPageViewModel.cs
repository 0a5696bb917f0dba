using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// One order with its totals, delivery address and lines. Each line's image, colour and size
    /// are loaded when the page first appears; a line with a tracking number can be tracked.
    /// </summary>
    public class OrderDetailsPageViewModel : PageViewModel
    {
        private ObservableCollection<OrderProduct> _items;

        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public OrderDetailsPageViewModel(Order order)
        {
            Order = order;
            _items = new ObservableCollection<OrderProduct>(order.OrderItems ?? Enumerable.Empty<OrderProduct>());
        }

        protected override string ScreenName => "Order Details";

        public Order Order { get; private set; }

        public string OrderNumber => Order.CustomerOrderNumber;

        public DateTime OrderDate => Order.OrderDate;

        public OrderStatusEnum? Status => Order.FulfillmentStatus?.Status;

        public decimal SubTotal => Order.SubTotal;

        public decimal ShippingTotal => Order.ShippingTotal;

        public decimal TaxTotal => Order.TaxTotal;

        public decimal NetTotal => Order.NetTotal;

        public Address ShippingAddress => Order.ShippingAddress;

        public ObservableCollection<OrderProduct> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Takes the order line; it can run only for a line with a tracking number.
        /// </summary>
        public ICommand TrackOrderCommand => new Command<OrderProduct>(TrackOrder, item => !string.IsNullOrEmpty(item?.TrackingNo));

        /// <summary>
        /// The details land on the order lines themselves, so the list is set again once all of
        /// them have loaded. A line whose details fail keeps what the order had.
        /// </summary>
        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                var items = Order.OrderItems?.ToList() ?? new List<OrderProduct>();
                await Task.WhenAll(items.Select(LoadItemDetails));
                Items = new ObservableCollection<OrderProduct>(items);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadItemDetails(OrderProduct item)
        {
            try
            {
                await OrderManager.GetOrderProductDetails(item);
            }
            catch (Exception e)
            {
                Logging.LogError($"error loading order item {item.SkuCode}", e);
            }
        }

        private async void TrackOrder(OrderProduct item)
        {
            await NavService.ShowOrderTrackingPage(item.TrackingNo);
        }
    }
}
