/*
 * Password step of login. LogIn signs in with the trimmed email and the password, then stores the
 * user's gender if none is saved yet and saves the local-unlock preference. It then closes the
 * modal and completes AuthenticationTask with the user. If the page is popped without a successful
 * login, the task completes with null instead. A web error, a wrong username or password, and any
 * other failure each get their own handling, and the busy flag is cleared on every path.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class LogInPageViewModel : AuthViewModel
    {
        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        protected override string ScreenName => "Log In Password";

        /// <summary>
        /// Set just before the modal is closed, so an OnPopped during that close does not complete
        /// the task with null.
        /// </summary>
        private bool _wasAuthenticated;
        private TaskCompletionSource<User> _authenticationTaskCompletionSource = new TaskCompletionSource<User>();

        public LogInPageViewModel(bool isRapid)
        {
            LogInCommand = new Command(LogIn);
            ForgotPasswordCommand = new Command(ForgotPassword);
            ToggleShowPasswordCommand = new Command(ToggleShowPassword);

			// Starts with the masking style from app resources. If that resource is missing, the
			// style stays null.
			if (Application.Current.Resources.TryGetValue("LabeledEntryInputViewPassword", out var style))
			{
				PasswordStyle = (Style)style;
			}

            ButtonImage = Images.SHOW_PASSWORD_STATE;

            // With isRapid set, the page shows the AccountFound title and the WeFoundAnAccount
            // detail. Otherwise it shows the LogIn title and no detail.
            Title = Localized[isRapid ? "AccountFound" : "LogIn"];
            DetailText = isRapid ? Localized["WeFoundAnAccount"] : string.Empty;
        }

        public Task<User> AuthenticationTask
        {
            get
            {
                return _authenticationTaskCompletionSource?.Task;
            }
        }

        public ICommand LogInCommand { get; private set; }
        public ICommand ForgotPasswordCommand { get; private set; }

		public ICommand ToggleShowPasswordCommand { get; private set; }

        protected internal override async Task OnPopped()
        {
            // Skipped after a successful login, because LogIn completes the task with the user
            // itself.
            if(!_wasAuthenticated)
            {
                _authenticationTaskCompletionSource.SetResult(null);
            }

            await base.OnPopped();
        }

        private async void LogIn()
        {
            try
            {
                // Reset for each attempt, so after a failed try a later pop still counts as a
                // cancel.
                _wasAuthenticated = false;
                IsBusy = true;
                var user = await UserMgr.Login(Email.Trim(), Password);
				// Runs before the preference save and navigation. An exception here reaches the
				// general handler and leaves the user on this page.
				await SaveUserGender(user);
                PrefsService.SetUseLocalAuthentication(IsUseLocalAuthentication);
                _wasAuthenticated = true;
                await NavService.PopModalAsync(animated: true);
                // Completed after the modal has closed, so the awaiting caller resumes with the
                // login page already gone.
                _authenticationTaskCompletionSource.SetResult(user);
                
            }
            catch(WebException ex)
            {
                await HandleWebException(ex);
            }
            catch (OcapiApiException ex) when (ex.IsUsernameOrPasswordIncorrect)
            {
                // Only the incorrect-credentials case gets this plain alert. Other API errors fall
                // through to the general handler below.
                Logging.Log("The username or password provided is incorrect.");
                AlertService.DisplayAlert(Localized["AuthenticationFailed"]);
            }
            catch (Exception ex)
            {
                HandleException(Localized["AuthenticationFailed"], ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public string Title { get; private set; }
        public string DetailText { get; private set; }

        #region ButtonImage
        private StateImages _buttonImage;

        public StateImages ButtonImage
        {
            get { return _buttonImage; }
            set { SetProperty(ref _buttonImage, value); }
        }
        #endregion

        #region PasswordStyle
        private Style _style;

        public Style PasswordStyle
        {
            get { return _style; }
            set { SetProperty(ref _style, value); }
        }
        #endregion

		private async Task SaveUserGender(User user)
		{
			var userGender = await UserMgr.GetUserGender();

			// The gender from the login is saved only when nothing is stored yet or the stored
			// value is Undefined, so an existing choice is kept.
			if (userGender == null || userGender == Gender.Undefined)
			{
				await UserMgr.SaveUserGender(user.Gender);
			}
		}

		private async void ForgotPassword()
        {
            try
            {
                // Passes the typed email to the reset page. It is empty, not null, when nothing
                // was typed.
                await NavService.PresentResetPasswordPage(Email);
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], ex);
            }
        }

        /// <summary>
        /// Starts false, matching the masked style and SHOW icon set in the constructor.
        /// </summary>
        private bool _showPassword;
        private void ToggleShowPassword()
        {
            _showPassword = !_showPassword;

            if(_showPassword)
            {
                // Unlike the constructor's TryGetValue, this indexer lookup expects the style
                // resource to exist.
                PasswordStyle = (Style)Xamarin.Forms.Application.Current.Resources["LabeledEntryInputViewNoPassword"];
                ButtonImage = Images.HIDE_PASSWORD_STATE;
            }
            else
            {
                PasswordStyle = (Style)Xamarin.Forms.Application.Current.Resources["LabeledEntryInputViewPassword"];
                ButtonImage = Images.SHOW_PASSWORD_STATE;
            }
        }
	}
}
