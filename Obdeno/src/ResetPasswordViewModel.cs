/*
 * Requests a password reset for an email address. The email field is focused when the page appears
 * and unfocused when it disappears, and the validity flag is computed on appear. The reset command
 * sends the trimmed email to the user manager. On success it pops this page and presents the
 * success page. A false result or an invalid email shows the same EmailIsIncorrect alert and
 * refocuses the field. Errors are reported rather than thrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class ResetPasswordViewModel : PageViewModel
    {
        private static IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        protected override string ScreenName => "Reset Password";

        public ICommand ResetPasswordCommand
        {
            get
            {
                return new Command(ResetPassword);
            }
        }

        #region Email
        private string _email;
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        #endregion

        #region IsEmailFocused
        private bool _isEmailFocused;
        public bool IsEmailFocused
        {
            get { return _isEmailFocused; }
            set { SetProperty(ref _isEmailFocused, value); }
        }
        #endregion

        #region IsValidEmail
        private bool _isValidEmail;
        public bool IsValidEmail
        {
            get { return _isValidEmail; }
            set { SetProperty(ref _isValidEmail, value); }
        }
        #endregion

        protected internal override async Task OnAppeared()
        {
            await base.OnAppeared();
            IsEmailFocused = true;
            // Computed on appear, so an email already present when the page shows gets its flag
            // without any edit.
            IsValidEmail = CheckIsValidEmail();
        }

        protected internal override async Task OnDisappearing()
        {
            await base.OnDisappearing();
            IsEmailFocused = false;
        }

        private async void ResetPassword()
        {
            IsBusy = true;
            // Focus is dropped before the request, and DisplayError puts it back on failure.
            IsEmailFocused = false;

            try
            {
                // IsValidEmail is set in OnAppeared and again by the page on every edit of the
                // email.
                if (IsValidEmail)
                {
                    // A false return is handled the same way as an invalid email.
                    if (await UserMgr.ResetPassword(Email.Trim(), false))
                    {
                        await SendToPasswordResetSuccessPage();
                    }
                    else
                    {
                        DisplayError("EmailIsIncorrect");
                    }
                }
                else
                {
                    DisplayError("EmailIsIncorrect");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the user manager land here. Navigation to the success page
                // catches its own errors.
                HandleException(Localized["UnableToResetPassword"], ex);
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public bool CheckIsValidEmail()
        {
            return !String.IsNullOrWhiteSpace(Email) && EmailValidator.IsValid(Email.Trim());
        }

        private void DisplayError(String localizationKey)
        {
            AlertService.DisplayAlert(Localized[localizationKey]);
            // Refocuses the email field so it can be corrected right after the alert.
            IsEmailFocused = true;
        }

        private async Task SendToPasswordResetSuccessPage()
        {
            try
            {
                // Pops this page before presenting the success page.
                await NavService.PopPageAsync();
                await NavService.PresentResetPasswordSuccessPage();
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], ex);
            }
        }
    }
}
