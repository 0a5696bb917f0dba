/*
 * Confirmation dialog for deleting a saved payment card. It shows the card image, number and
 * expiry text, and ResultTask completes true for Yes and false for No or cancel.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class DeletePaymentConfirmationPageViewModel : DialogPageViewModel
    {
        private readonly Payment _payment;
        private readonly TaskCompletionSource<bool> _resultSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// The card properties dereference the payment and its PaymentCard, so both must be
        /// non-null.
        /// </summary>
        public DeletePaymentConfirmationPageViewModel(Payment payment)
        {
            _payment = payment;
        }

        public ICommand YesCommand => new Command(() => Dismiss(true));
        public ICommand NoCommand => new Command(() => Dismiss(false));

        public string CardImage => _payment.Image;
        public string CardNumber => _payment.PaymentCard.Number;
        /// <summary>
        /// Produces the localized word for Expires, a space, and then the card's expiration date as
        /// stored.
        /// </summary>
        public string CardExpDate => Localized["Expires"] + " " + _payment.PaymentCard.ExpirationDate;

        public Task<bool> ResultTask => _resultSource.Task;

        protected override void OnCanceled()
        {
            _resultSource.TrySetResult(false);
        }

        private async void Dismiss(bool result)
        {
            // The result is set before the dismissal is awaited, so an awaiting caller can proceed
            // while the dialog is still closing.
            _resultSource.TrySetResult(result);
            await DialogService.DismissDialogAsync(true);
        }
    }
}
