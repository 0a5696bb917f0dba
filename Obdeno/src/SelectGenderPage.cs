using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Gender picker of the onboarding (SelectGenderPageViewModel): two tiles, women and men.
    /// SelectionTask completes with the saved choice; leaving the page without a choice saves and
    /// returns Undefined, so the awaiting flow goes on.
    /// </summary>
    public class SelectGenderPage : BaseContentPage<SelectGenderPageViewModel>
    {
        public SelectGenderPage()
        {
            HasSwipeBack = false;
            ViewModel = new SelectGenderPageViewModel();
        }

        public Task<Gender> SelectionTask => ViewModel.SelectionTask;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the task goes on at once and would have its next navigation dropped.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!SelectionTask.IsCompleted)
                    ViewModel.SelectGenderCommand.Execute(Gender.Undefined);
            });
        }
    }
}
