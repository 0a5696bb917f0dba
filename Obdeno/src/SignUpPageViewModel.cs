/*
 * Sign-up form for a new account. Every property change recomputes IsValidSignUp. That check
 * requires a first and last name, a valid email, a valid password, and accepted terms when loyalty
 * is on. Next builds a User from the fields and completes EntryTask with it and the local-unlock
 * choice, while popping first completes the task with the default result. The email and password
 * done commands only set error flags, and they treat an empty field as not invalid.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public struct SignUpPageResult
    {
        /// <summary>
        /// Null in the default result, which is how a caller sees that the page closed without a
        /// sign-up.
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// Carries the toggle to the caller, because this page does not save the preference itself.
        /// </summary>
        public bool UseLocalAuthentication { get; set; }
    }

    public class SignUpPageViewModel : AuthViewModel
    {
        protected override string ScreenName => "Sign Up";

		#region FirstName
        private string _firstName = string.Empty;
		public string FirstName
		{
			get { return _firstName; }
			set { SetProperty(ref _firstName, value); }
		}
		#endregion

		#region LastName
        private string _lastName = string.Empty;
		public string LastName
		{
			get { return _lastName; }
			set { SetProperty(ref _lastName, value); }
		}
		#endregion

        private bool _isAcceptTermsAndConditions;

		#region IsAcceptTermsAndConditions
		public bool IsAcceptTermsAndConditions
		{
			get { return _isAcceptTermsAndConditions; }
			set
			{
                SetProperty(ref _isAcceptTermsAndConditions, value);
                // Edits to the name, email or password refresh IsValidSignUp too, through the
                // PropertyChanged handler set in the constructor.
                IsValidSignUp = CheckIsValidSignUp();
			}
		}
		#endregion

		/// <summary>
		/// Set after a successful Next so that OnPopped does not complete the task with the default
		/// result.
		/// </summary>
		private bool _didGoNext;

		private readonly TaskCompletionSource<SignUpPageResult> _entryTaskCompletionSource = new TaskCompletionSource<SignUpPageResult>();

		public Task<SignUpPageResult> EntryTask
		{
			get
			{
				return _entryTaskCompletionSource?.Task;
			}
		}

        #region PageTitle
        private string _pageTitle;
        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }
		#endregion

        #region SignUpButtonTitle
        private string _signUpButtonTitle;
        public string SignUpButtonTitle
        {
            get { return _signUpButtonTitle; }
            set { SetProperty(ref _signUpButtonTitle, value); }
        }
        #endregion

        #region IsValidSignUp
        private bool _isValidSignUp;
        public bool IsValidSignUp
        {
            get { return _isValidSignUp; }
            set { SetProperty(ref _isValidSignUp, value); }
        }
        #endregion

        public SignUpPageViewModel(bool isJoin)
        {
            // isJoin switches the title and button to the join-list wording.
            PageTitle = Localized[isJoin ? "JoinObdenoList" : "SignUp"];
            SignUpButtonTitle = Localized[isJoin ? "BecomeAMember" : "SignUp"];
            // Any property change, not only the form fields, reruns the full check.
            PropertyChanged += (sender, args) => IsValidSignUp = CheckIsValidSignUp();
        }

        public ICommand NextCommand
        {
            get
            {
                return new Command(Next);
            }
        }

        public FormattedString TermsAndConditionsHelpText
        {
            get
            {
                // Five localized pieces are joined by single spaces. The resulting string converts
                // implicitly to a FormattedString.
                return string.Format("{0} {1} {2} {3} {4}",
                    Localized["IWantToBecomeA"], Localized["MembershipType"], Localized["MemberAnd"], Localized["AgreeToThe"], Localized["TermsAndConditions"]);
            }
        }

        protected internal override async Task OnPopped()
        {
            if(!_didGoNext)
            {
                _entryTaskCompletionSource.TrySetResult(default(SignUpPageResult));
            }

            await base.OnPopped();
        }

        #region IsEmailValid
        /// <summary>
        /// Starts true, so the field isn't flagged before its done command has run.
        /// </summary>
        private bool _isEmailValid = true;
        public bool IsEmailValid
        {
            get { return _isEmailValid; }
            set { SetProperty(ref _isEmailValid, value); }
        }
        #endregion

        #region IsPasswordValid
        private bool _isPasswordValid = true;
        public bool IsPasswordValid
        {
            get { return _isPasswordValid; }
            set { SetProperty(ref _isPasswordValid, value); }
        }
        #endregion

        public bool IsSignUpForObdenoListVisible
        {
            get
            {
                // The terms box is shown only when loyalty is on, which matches the terms
                // condition in CanGoNext.
                return FeatureFlagManager.IsUsingLoyalty;
            }
        }


        public string FirstNameRequiredText {
            // Each of these texts is a field label, a space, and the localized Required or Invalid
            // word.
            get { return Localized["FirstName"] + ' ' + Localized["Required"]; }
        }
        public string LastNameRequiredText {
            get { return Localized["LastName"] + ' ' + Localized["Required"]; }
        }
        public string EmailRequiredText {
            get { return Localized["Email"] + ' ' + Localized["Required"]; }
        }
        public string PasswordRequiredText {
            get { return Localized["PasswordEntryPlaceholder"] + ' ' + Localized["Required"]; }
        }

        public string EmailInvalidText {
            get { return Localized["Email"] + ' ' + Localized["Invalid"]; }
        }
        public string PasswordInvalidText {
            get { return Localized["PasswordEntryPlaceholder"] + ' ' + Localized["Invalid"]; }
        }

        public ICommand EmailDoneCommand {
            get { return new Command(ValidateEmail); }
        }

        public ICommand PasswordDoneCommand {
            get { return new Command(ValidatePassword); }
        }

        private void Next()
        {
            // A tap on an invalid form does nothing. The button state follows IsValidSignUp.
            if(CanGoNext())
            {
                User user = CreateUser();
                // TrySetResult keeps the first submission if Next runs twice.
                _entryTaskCompletionSource.TrySetResult(new SignUpPageResult { User = user, UseLocalAuthentication = IsUseLocalAuthentication });
                _didGoNext = true;
            }
        }

        public bool CheckIsValidSignUp()
        {
            return CanGoNext();
        }

        private bool CanGoNext()
        {
            // Both names need at least one non-space character. The email and password are trimmed
            // before validation. Terms matter only when loyalty is on, so with loyalty off an
            // unchecked box still passes.
            return (!String.IsNullOrWhiteSpace(FirstName) &&
                !String.IsNullOrWhiteSpace(LastName) &&
                !String.IsNullOrEmpty(Email) && 
                EmailValidator.IsValid(Email.Trim()) &&
                PasswordValidator.IsValid(Password.Trim()) &&
                (IsAcceptTermsAndConditions || !FeatureFlagManager.IsUsingLoyalty));
        }

        private User CreateUser() {
            // The email is stored trimmed, but the password and names keep their exact text.
            // Because validation trimmed the password, the stored password can differ from the
            // checked one by leading or trailing spaces.
            return new User { Email = Email.Trim(), Password = Password, FirstName = FirstName, LastName = LastName };
        }

        private void ValidateEmail()
        {
            // An empty email counts as valid here, so only a filled-in bad email raises the flag.
            // CanGoNext still rejects an empty email.
            IsEmailValid = String.IsNullOrEmpty(Email) || EmailValidator.IsValid(Email.Trim());
        }

        private void ValidatePassword()
        {        
            // The same rule applies to the password: an empty field is not flagged here, and only
            // a filled-in password that fails the trimmed check is.
            IsPasswordValid = String.IsNullOrEmpty(Password) || PasswordValidator.IsValid(Password.Trim());
        }
	}
}
