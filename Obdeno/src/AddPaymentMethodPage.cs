using System.Threading.Tasks;

namespace Obdeno
{
	/// <summary>
	/// Add payment method page UI.
	/// </summary>
	public class AddPaymentMethodPage : BaseContentPage<AddPaymentMethodPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the add payment method page UI.
		/// </summary>
		public AddPaymentMethodPage() => ViewModel = new AddPaymentMethodPageViewModel();

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<PaymentMethod> PaymentTask
        {
            get
            {
                // The page holds no state of its own for the result; callers await the view
                // model's task, so the page can be popped and the task still completes.
                return ViewModel.PaymentTask;
            }
        }
	}
}
