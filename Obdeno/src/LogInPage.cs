using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Password step of log in (LogInPageViewModel) for the email found on the email step.
    /// AuthenticationTask completes with the logged-in user, or null when the page is left.
    /// </summary>
    public class LogInPage : BaseContentPage<LogInPageViewModel>
    {
        public LogInPage(bool isRapid, string email)
        {
            ViewModel = new LogInPageViewModel(isRapid) { Email = email };
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Title;

            // The switch only shows the setting; a flip goes through the view model's toggle.
            this.FindByName<Switch>("localAuthSwitch").Toggled += (sender, args) =>
            {
                if (args.Value != ViewModel.IsUseLocalAuthentication)
                    ViewModel.ToggleLocalAuthenticationCommand.Execute(null);
            };
        }

        public Task<User> AuthenticationTask => ViewModel.AuthenticationTask;

        protected internal override Task OnPopped()
        {
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the view model's task goes on at once; its next navigation would be dropped.
            Device.BeginInvokeOnMainThread(async () => await base.OnPopped());
            return Task.CompletedTask;
        }
    }
}
