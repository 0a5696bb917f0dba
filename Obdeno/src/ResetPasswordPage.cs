using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Asks for the email to send a password reset to (ResetPasswordViewModel), starting from the
    /// email given on the log-in page. The email's validity is checked again on every change,
    /// since the view model checks it only when the page appears.
    /// </summary>
    public class ResetPasswordPage : BaseContentPage<ResetPasswordViewModel>
    {
        public ResetPasswordPage(string email)
        {
            ViewModel = new ResetPasswordViewModel { Email = email };
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["ResetPassword"];
            this.FindByName<ObdenoLabeledEntry>("emailEntry").TextChanged += (sender, args) =>
            {
                ViewModel.Email = args.NewTextValue;
                ViewModel.IsValidEmail = ViewModel.CheckIsValidEmail();
            };
        }
    }
}
