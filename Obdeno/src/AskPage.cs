using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Full-screen explainer before a permission request (push notifications or location, per
    /// the AskPageViewModel given). SelectionTask completes with GRANT or POSTPONE; leaving the
    /// page without a choice counts as POSTPONE.
    /// </summary>
    public class AskPage : BaseContentPage<AskPageViewModel>
    {
        public AskPage(AskPageViewModel viewModel)
        {
            HasSwipeBack = false;
            ViewModel = viewModel;
        }

        public Task<AskPageResult> SelectionTask => ViewModel.SelectionTask;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the task goes on at once and would have its next navigation dropped.
            Device.BeginInvokeOnMainThread(() => ViewModel.PostponeCommand.Execute(null));
        }
    }
}
