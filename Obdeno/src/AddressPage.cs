using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Add or edit an address of the address book (AddressPageViewModel, hosting AddressView).
    /// AddressTask completes with the entered address on Continue, or with no address when the
    /// page is popped.
    /// </summary>
    public class AddressPage : BaseContentPage<AddressPageViewModel>
    {
        public AddressPage(Address address)
        {
            ViewModel = new AddressPageViewModel(address);
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Title;
        }

        /// <summary>
        /// The current round's task; after the view model's Reset the caller reads the view
        /// model's AddressTask again.
        /// </summary>
        public Task<AddressResult> AddressTask => ViewModel.AddressTask;
    }
}
