/*
 * Loads the customer's orders once the base class runs Initialize after the first push. It stores
 * them newest first in a new collection and sets IsEmpty when none came back, and a tapped order
 * goes to the navigation service.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The customer's past orders, newest first; tapping one opens its details.
    /// </summary>
    public class OrderHistoryPageViewModel : PageViewModel
    {
        private ObservableCollection<Order> _orders = new ObservableCollection<Order>();
        private bool _isEmpty;

        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        protected override string ScreenName => "Order History";

        public ObservableCollection<Order> Orders
        {
            get => _orders;
            private set => SetProperty(ref _orders, value);
        }

        /// <summary>
        /// True once loading found no orders.
        /// </summary>
        public bool IsEmpty
        {
            get => _isEmpty;
            private set => SetProperty(ref _isEmpty, value);
        }

        public ICommand OpenOrderCommand => new Command<Order>(OpenOrder);

        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                var orders = await OrderManager.GetOrders();
                // Orders with the same OrderDate keep the order GetOrders returned them in, since
                // OrderByDescending is a stable sort.
                Orders = new ObservableCollection<Order>(orders.OrderByDescending(o => o.OrderDate));
                // This is set only after loading, so it stays false while orders are loading and
                // when GetOrders throws.
                IsEmpty = !Orders.Any();
            }
            finally
            {
                // This runs even when GetOrders throws, and the exception still reaches the base
                // RunInitialize, which shows it as an alert.
                IsBusy = false;
            }
        }

        private async void OpenOrder(Order order)
        {
            if (order != null)
            {
                await NavService.PresentOrderDetailsPage(order);
            }
        }
    }
}
