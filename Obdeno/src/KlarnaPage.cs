using System.Threading.Tasks;

namespace Obdeno
{
	/// <summary>
	/// Klarna page UI.
	/// </summary>
	public class KlarnaPage : BaseContentPage<KlarnaPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the Klarna page UI.
		/// </summary>
		public KlarnaPage() => ViewModel = new KlarnaPageViewModel();

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<Payment> KlarnaTask
        {
            get
            {
                // Callers await this task to receive the payment produced by this page's view
                // model.
                return ViewModel.KlarnaTask;
            }
        }
	}
}
