/*
 * Base for dialog view models. Canceling dismisses the dialog through the dialog service and then
 * calls the OnCanceled hook, which subclasses override to complete their own result. A one-time
 * flag blocks repeated cancels through the command.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class DialogPageViewModel : PageViewModel
    {
        private bool _hasCanceled;

        protected IDialogService DialogService => AppContainer.Resolve<IDialogService>();

        /// <summary>
        /// CanCancel disables the command after the first cancel.
        /// </summary>
        public ICommand CancelCommand => new Command(Cancel, CanCancel);

        public bool IsDismissedAnimated { get; set; } = true;

        /// <summary>
        /// CancelAsync neither checks nor sets the flag, so callers that use it directly are not
        /// guarded against repeats.
        /// </summary>
        public async Task CancelAsync()
        {
            await DialogService.DismissDialogAsync(IsDismissedAnimated);
            // The hook runs only after a successful dismissal; if dismissal throws, OnCanceled is
            // skipped.
            OnCanceled();
        }

        protected virtual void OnCanceled()
        { }

        protected virtual async void Cancel()
        {
            // A second cancel, such as a quick second tap, is ignored while or after the first
            // one dismisses the dialog.
            if (_hasCanceled)
                return;

            try
            {
                _hasCanceled = true;
                await CancelAsync();
            }
            catch (System.Exception e)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        bool CanCancel()
        {
            return !_hasCanceled;
        }
    }
}
