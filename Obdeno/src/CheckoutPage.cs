using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Checkout page UI.
	/// </summary>
    public class CheckOutPage : BaseContentPage<CheckoutPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class describing the checkout page UI.
		/// </summary>
        public CheckOutPage() => ViewModel = new CheckoutPageViewModel();
	}
}
