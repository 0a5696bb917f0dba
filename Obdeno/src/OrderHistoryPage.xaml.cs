/*
 * Order history page that looks up its named navigation bar and creates a fresh view model.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public class OrderHistoryPage : BaseContentPage<OrderHistoryPageViewModel>
    {
        public OrderHistoryPage()
        {
            _navigationBar = this.FindByName<NavigationBar>("navigationBar");
            ViewModel = new OrderHistoryPageViewModel();
        }
    }
}
