/*
 * First login step. It validates an email and completes EntryTask with a result holding the email
 * and this view model. Choosing sign-up instead closes the modal, runs the sign-up flow, and
 * completes the task with the default result. Popping the page without going on also completes it
 * with the default result. Reset prepares a fresh task so the same instance can be used again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public struct PreLogInPageResult
    {
        public string Email { get; set; }
        /// <summary>
        /// A reference back to this page's view model. It is null in the default result used for
        /// cancel and sign-up, as is Email.
        /// </summary>
        public PreLogInPageViewModel ViewModel { get; set; }
    }

    public class PreLogInPageViewModel : PageViewModel
    {
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public ICommand ConnectAccountCommand { get; private set; }
        public ICommand ShowSignUpCommand { get; private set; }
        public string Title { get; private set; }
        public string ButtonTitle { get; private set; }
        private TaskCompletionSource<PreLogInPageResult> _entryTaskCompletionSource;
        protected override string ScreenName => "Log In Email";

        public PreLogInPageViewModel(bool isRapid)
        {
            _entryTaskCompletionSource = new TaskCompletionSource<PreLogInPageResult>();
            ConnectAccountCommand = new Command(ConnectAccount);
            ShowSignUpCommand = new Command(ShowSignUp);

            // With isRapid set, the detail text puts the app name into the EnterYourEmail format.
            // Otherwise it is empty.
            DetailText = isRapid ? string.Format(Localized["EnterYourEmail"], BrandStrings.AppName) : string.Empty;
            Title = Localized[isRapid ? "ObdenoListEmail" : "LogIn"];
            ButtonTitle = Localized[isRapid ? "ConnectAccount" : "PreLoginButtonText"];
        }

        #region Email
        private string _email;
        public string Email
        {
            get { return _email ?? string.Empty; }
            set { SetProperty(ref _email, value); }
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

        #region DetailText
        private string _detailText;
        public string DetailText
        {
            get { return _detailText; }
            set { SetProperty(ref _detailText, value); }
        }
        #endregion

        public Task<PreLogInPageResult> EntryTask
        {
            get
            {
                return _entryTaskCompletionSource?.Task;
            }
        }

        public void Reset()
        {
            // A completed task can't be completed again, so reuse needs a new source. Code still
            // holding the old EntryTask will not see later results.
            _entryTaskCompletionSource = new TaskCompletionSource<PreLogInPageResult>();
            _wentNext = false;
        }

        public void EmailTextChanged(object sender, TextChangedEventArgs args)
        {
            // Validates the new text carried by the event args.
            IsValidEmail = EmailValidator.IsValid(args.NewTextValue);
        }

        private bool _wentNext;
        private void ConnectAccount()
        {
            if (IsValidEmail)
            {
                IsBusy = true;
                _entryTaskCompletionSource.TrySetResult(new PreLogInPageResult { Email = Email, ViewModel = this });
                // Marks that the task was completed on purpose, so OnPopped skips its default
                // result.
                _wentNext = true;
            }
        }

        private async void ShowSignUp()
        {
            // Set before the modal closes so that OnPopped does not complete the task early. The
            // task is completed only after the sign-up flow has finished.
            _wentNext = true;
            await NavService.PopModalAsync(animated: true);
            await PageFlowManager.DoSignUpFlow(false);
            // The default result, with a null email and view model, tells the caller that login
            // was not chosen.
            _entryTaskCompletionSource.TrySetResult(default(PreLogInPageResult));
	    }

		protected internal override async Task OnPopped()
		{
			// A pop without a choice completes the task with the default result, so the awaiting
			// caller is not left waiting.
			if (!_wentNext)
			{
				_entryTaskCompletionSource.TrySetResult(default(PreLogInPageResult));
			}

			await base.OnPopped();
		}
	}
}
