using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Sign-up form (SignUpPageViewModel; the rapid onboarding shows it as "join the list").
    /// EntryTask completes with the new user and the unlock choice, or an empty result when the
    /// page is left.
    /// </summary>
    public class SignUpPage : BaseContentPage<SignUpPageViewModel>
    {
        public SignUpPage(bool isRapid)
        {
            ViewModel = new SignUpPageViewModel(isRapid);
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.PageTitle;

            // The switch only shows the setting; a flip goes through the view model's toggle.
            this.FindByName<Switch>("localAuthSwitch").Toggled += (sender, args) =>
            {
                if (args.Value != ViewModel.IsUseLocalAuthentication)
                    ViewModel.ToggleLocalAuthenticationCommand.Execute(null);
            };
        }

        public Task<SignUpPageResult> EntryTask => ViewModel.EntryTask;

        protected internal override Task OnPopped()
        {
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the view model's task goes on at once; its next navigation would be dropped.
            Device.BeginInvokeOnMainThread(async () => await base.OnPopped());
            return Task.CompletedTask;
        }
    }
}
