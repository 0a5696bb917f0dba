using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Payment method page UI.
	/// </summary>
	public class PaymentMethodPage : BaseContentPage<PaymentMethodPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the payment method page UI.
		/// </summary>
		public PaymentMethodPage() => ViewModel = new PaymentMethodPageViewModel();

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<PaymentResult> PaymentTask
        {
            get
            {
                // The page only forwards the view model's task; completion is driven entirely by
                // the view model.
                return ViewModel.PaymentTask;
            }
        }
    }
}
