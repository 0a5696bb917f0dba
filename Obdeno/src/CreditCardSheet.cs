using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Credit card sheet page UI.
	/// </summary>
	public class CreditCardSheet : BaseContentPage<CreditCardSheetViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the credit card sheet page UI.
		/// </summary>
		public CreditCardSheet(Payment creditCard) => ViewModel = new CreditCardSheetViewModel(creditCard); 

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<PaymentResult> PaymentTask
        {
            get
            {
                // The sheet exposes the view model's result task under a payment name; both refer
                // to the same task.
                return ViewModel.ResultTask;
            }
        }
	}
}
