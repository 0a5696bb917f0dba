using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Email step of log in (PreLogInPageViewModel, whose EntryTask the flow awaits). The email
    /// field's text changes go to the view model's EmailTextChanged, which decides whether the
    /// continue button does anything.
    /// </summary>
    public class PreLogInPage : BaseContentPage<PreLogInPageViewModel>
    {
        public PreLogInPage(bool isRapid)
        {
            ViewModel = new PreLogInPageViewModel(isRapid);
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Title;
            this.FindByName<ObdenoLabeledEntry>("emailEntry").TextChanged += ViewModel.EmailTextChanged;
        }

        protected internal override Task OnPopped()
        {
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the view model's task goes on at once; its next navigation would be dropped.
            Device.BeginInvokeOnMainThread(async () => await base.OnPopped());
            return Task.CompletedTask;
        }
    }
}
