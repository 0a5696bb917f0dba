using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Dialog asking the shopper to log in or sign up (AuthenticationPageViewModel).
    /// AuthenticationTask completes with LOGIN or SIGNUP, or NONE when the dialog is cancelled
    /// (back button or a tap outside it).
    /// </summary>
    public class AuthenticationPage : DialogPage<AuthenticationPageViewModel>
    {
        public AuthenticationPage(AuthenticationContext context)
        {
            ViewModel = new AuthenticationPageViewModel(context);
        }

        public Task<AuthResult> AuthenticationTask => ViewModel.AuthenticationTask;
    }
}
