using System.Threading.Tasks;

namespace Obdeno
{
	/// <summary>
	/// Checkout summary page UI.
	/// </summary>
	public class CheckoutSummaryPage : BaseContentPage<CheckoutSummaryPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the checkout summary page UI.
		/// </summary>
		public CheckoutSummaryPage() => ViewModel = new CheckoutSummaryPageViewModel();

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<bool> ResultTask
        {
            get
            {
                // The caller awaits this task to learn the outcome of the summary step; the page
                // itself never completes it.
                return ViewModel.ResultTask;
            }
        }
	}
}
