using System.Threading.Tasks;

namespace Obdeno
{
	/// <summary>
	/// Purchase confirmation page UI.
	/// </summary>
	public class PurchaseConfirmationPage : BaseContentPage<PurchaseConfirmationPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the purchase confirmation page UI.
		/// </summary>
        public PurchaseConfirmationPage(CheckoutOrder order) => ViewModel = new PurchaseConfirmationPageViewModel(order); 

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<Order> OrderTask
        {
            get
            {
                // Awaiting this yields the order produced from the checkout order passed to the
                // constructor.
                return ViewModel.OrderTask;
            }
        }
	}
}
