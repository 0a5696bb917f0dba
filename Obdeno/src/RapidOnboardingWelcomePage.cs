using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Welcome page of the rapid (in-store link) onboarding: join the list as a NEW member or
    /// connect an EXISTING account. SelectionTask completes with the choice; leaving the page
    /// without one counts as NEW, the enum's default. isRunning tells whether the app was
    /// already running when the link came in; the page looks the same either way.
    /// </summary>
    public class RapidOnboardingWelcomePage : XamlContentPage
    {
        private readonly TaskCompletionSource<WelcomePageSelectionResult> _selectionSource = new TaskCompletionSource<WelcomePageSelectionResult>();

        public RapidOnboardingWelcomePage(bool isRunning)
        {
            HasSwipeBack = false;
            this.FindByName<Label>("welcomeLabel").Text = LocalizationService.GetText("Welcome");

            var joinButton = this.FindByName<Button>("joinButton");
            joinButton.Text = LocalizationService.GetText("JoinObdenoList");
            joinButton.Command = new Command(() => _selectionSource.TrySetResult(WelcomePageSelectionResult.NEW));

            var logInButton = this.FindByName<Button>("logInButton");
            logInButton.Text = LocalizationService.GetText("LogIn");
            logInButton.Command = new Command(() => _selectionSource.TrySetResult(WelcomePageSelectionResult.EXISTING));
        }

        public Task<WelcomePageSelectionResult> SelectionTask => _selectionSource.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the task goes on at once and would have its next navigation dropped.
            Device.BeginInvokeOnMainThread(() => _selectionSource.TrySetResult(WelcomePageSelectionResult.NEW));
        }
    }
}
