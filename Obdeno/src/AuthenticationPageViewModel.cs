/*
 * Dialog that asks a signed-out user to either sign up or log in. Its message is chosen from the
 * authentication context. The choice is handed back by completing AuthenticationTask with SIGNUP
 * or LOGIN, or with NONE when the dialog is canceled. Only the first result counts.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class AuthenticationPageViewModel : DialogPageViewModel
    {
        private readonly AuthenticationContext _authenticationContext;

        protected override string ScreenName => "Authentication";

        private TaskCompletionSource<AuthResult> _authenticationTaskCompletionSource = new TaskCompletionSource<AuthResult>();
        public Task<AuthResult> AuthenticationTask
        {
            get
            {
                return _authenticationTaskCompletionSource?.Task;
            }
        }

        public string Message
        {
            get
            {
                // When the context yields no key, the generic AuthenticationMessage text is used
                // instead.
                var localizationKey = LocalizationKeyAttribute.GetLocalizationKey(_authenticationContext);
                return Localized[localizationKey ?? "AuthenticationMessage"];
            }
        }

        public ICommand SignUpCommand
        {
            get
            {
                // A new command is built on every read. It only completes the task, so whatever
                // follows the choice is up to the code awaiting AuthenticationTask.
                return new Command(OpenSignUpPage);
            }
        }

        public ICommand LogInCommand
        {
            get
            {
                return new Command(OpenLogInPage);
            }
        }

        public AuthenticationPageViewModel(AuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
        }

        protected override void OnCanceled()
        {
            // TrySetResult keeps a cancel that arrives after a button tap from replacing the
            // earlier choice.
            _authenticationTaskCompletionSource.TrySetResult(AuthResult.NONE);
        }

        private void OpenSignUpPage()
        {
            _authenticationTaskCompletionSource.TrySetResult(AuthResult.SIGNUP);
        }

        private void OpenLogInPage()
        {
            _authenticationTaskCompletionSource.TrySetResult(AuthResult.LOGIN);
        }
    }
}
