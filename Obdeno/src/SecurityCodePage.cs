using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Security code page UI.
	/// </summary>
	public class SecurityCodePage : BaseContentPage<SecurityCodePageViewModel>
	{
		private readonly ObdenoLabeledEntry _ccvEntry;

		/// <summary>
		/// Initializes a new instance of the class decribing the security code page UI.
		/// </summary>
        public SecurityCodePage(Payment paymentCreditCard)
		{
            // The entry is resolved before the view model is assigned; its handlers are attached
            // only later in OnAppearing.
            _ccvEntry = FindByName("ccvEntry") as ObdenoLabeledEntry;
			ViewModel = new SecurityCodePageViewModel(paymentCreditCard);
		}

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<PaymentRequestResult> PaymentTask
        {
            get
            {
                return ViewModel.PaymentTask;
            }
        }

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            // Focus moves to the code field once, right after the push completes.
            _ccvEntry.SetFocus();
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            // Every edit re-runs code validation while the page is visible.
            _ccvEntry.TextChanged += OnTextChanged;
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            _ccvEntry.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs args) => ViewModel.ValidateCCV();
	}
}
