using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// "Check your inbox" page after a reset email was sent (PasswordResetSuccessPageViewModel);
    /// Done closes the whole log-in modal.
    /// </summary>
    public class PasswordResetSuccessPage : BaseContentPage<PasswordResetSuccessPageViewModel>
    {
        public PasswordResetSuccessPage()
        {
            ViewModel = new PasswordResetSuccessPageViewModel();
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["ResetPassword"];
        }
    }
}
