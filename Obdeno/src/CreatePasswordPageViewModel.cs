/*
 * Collects a new password. The button is enabled only when the password has at least 5 characters
 * and the terms box is checked. A valid submit saves the local-unlock preference and completes
 * EntryTask with the password. Leaving the page first completes the task with null, so the
 * awaiting caller can tell the two cases apart.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
	public class CreatePasswordPageViewModel : AuthViewModel
	{
		protected override string ScreenName => "Create Password";
        public ICommand LogInCommand { get; private set; }
        private IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        public CreatePasswordPageViewModel()
        {
            LogInCommand = new Command(LogIn);
            ButtonCaption = Localized["EnterPassword"];
		}

		#region IsValidPassword
		private bool _isValidPassword;
		public bool IsValidPassword
		{
			get { return _isValidPassword; }
			set { SetProperty(ref _isValidPassword, value); }
		}
		#endregion

		#region IsAcceptTermsAndConditions
		private bool _isAcceptTermsAndConditions;
		public bool IsAcceptTermsAndConditions
		{
			get { return _isAcceptTermsAndConditions; }
			set
            {
                SetProperty(ref _isAcceptTermsAndConditions, value);
                // Rechecking here lets ticking or unticking the box update the button without any
                // edit to the password.
                CheckValidPassword();
            }
		}
		#endregion

        #region ButtonCaption
        private string _buttonCaption;
        public string ButtonCaption
        {
            get { return _buttonCaption; }
            set { SetProperty(ref _buttonCaption, value); }
        }
        #endregion

        private TaskCompletionSource<string> _entryTaskCompletionSource = new TaskCompletionSource<string>();

        public Task<string> EntryTask
        {
            get
            {
                return _entryTaskCompletionSource?.Task;
            }
        }

        protected internal override async Task OnPopped()
        {
            // If LogIn has already set the password, TrySetResult ignores this null.
            _entryTaskCompletionSource.TrySetResult(null);

            await base.OnPopped();
        }

        private void LogIn()
        {
            // Taps while the form is invalid do nothing, and the caption still reads
            // EnterPassword.
            if (IsValidPassword)
            {
                PrefsService.SetUseLocalAuthentication(IsUseLocalAuthentication);
                _entryTaskCompletionSource.TrySetResult(Password);
            }
        }

        public void PasswordTextChanged(object sender, TextChangedEventArgs args)
        {
            CheckValidPassword();
        }

        private void CheckValidPassword()
        {
            // The length counts spaces because Password is not trimmed. Example: "abcd" with terms
            // accepted gives false (length 4), while "abcde" gives true and the caption switches
            // to ConfirmPassword.
            IsValidPassword = (Password.Length >= 5 && IsAcceptTermsAndConditions);
            ButtonCaption = Localized[IsValidPassword ? "ConfirmPassword" : "EnterPassword"];
        }
    }
}
