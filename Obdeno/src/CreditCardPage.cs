using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Add or edit a saved card from the profile (CreditCardPageViewModel). PaymentTask completes
    /// with the card on Continue, or with no card when the page is popped; after a failed save
    /// the caller resets the result's ResettablePage and waits on it again.
    /// </summary>
    public class CreditCardPage : BaseContentPage<CreditCardPageViewModel>
    {
        public CreditCardPage(Payment payment)
        {
            ViewModel = new CreditCardPageViewModel(payment);
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Title;
        }

        public Task<CreditCardResult> PaymentTask => ViewModel.ResultTask;
    }
}
