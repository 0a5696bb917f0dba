/*
 * Order details page that looks up its named navigation bar and builds its view model from the
 * given order.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public class OrderDetailsPage : BaseContentPage<OrderDetailsPageViewModel>
    {
        public OrderDetailsPage(Order order)
        {
            _navigationBar = this.FindByName<NavigationBar>("navigationBar");
            ViewModel = new OrderDetailsPageViewModel(order);
        }
    }
}
