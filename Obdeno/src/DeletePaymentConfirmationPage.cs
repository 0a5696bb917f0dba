using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Dialog asking whether to delete a saved card (DeletePaymentConfirmationPageViewModel).
    /// ResultTask is true after Delete, false after Cancel, a tap outside or the back button.
    /// </summary>
    public class DeletePaymentConfirmationPage : DialogPage<DeletePaymentConfirmationPageViewModel>
    {
        public DeletePaymentConfirmationPage(Payment payment)
        {
            ViewModel = new DeletePaymentConfirmationPageViewModel(payment);
        }

        public Task<bool> ResultTask => ViewModel.ResultTask;
    }
}
