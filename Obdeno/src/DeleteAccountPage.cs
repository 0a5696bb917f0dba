using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Account deletion (DeleteAccountPageViewModel): the shopper confirms with the switch, then
    /// deletes. AccountDeletedTask completes when the page is popped, with true only if the
    /// account was deleted.
    /// </summary>
    public class DeleteAccountPage : BaseContentPage<DeleteAccountPageViewModel>
    {
        public DeleteAccountPage()
        {
            ViewModel = new DeleteAccountPageViewModel();
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["DeleteAccount"];
        }

        public Task<bool> AccountDeletedTask => ViewModel.AccountDeletedTask;
    }
}
