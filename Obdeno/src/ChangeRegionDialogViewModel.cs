/*
 * Backs a region-change dialog whose ResultTask the caller awaits. The task completes true after
 * Continue dismisses the dialog, and false when the dialog is canceled.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class ChangeRegionDialogViewModel : DialogPageViewModel
    {
        public ICommand ContinueCommand => new Command(Continue);

        private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        public Task<bool> ResultTask => _taskCompletionSource.Task;

        protected override void OnCanceled()
        {
            _taskCompletionSource.TrySetResult(false);
        }

        private async void Continue()
        {
            await DialogService.DismissDialogAsync(false);
            // The result is set only after the dismissal has been awaited. TrySetResult makes any
            // later cancel a no-op, so the first outcome stands.
            _taskCompletionSource.TrySetResult(true);
        }
    }
}
