using System;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Shows alerts and confirmations as dialogs over the root page: an alert is a SimpleModal
    /// with an OK button, a confirmation a ConfirmationModal. A title goes on the line above the
    /// message. The async calls finish when the dialog has been closed; a dialog that could not
    /// be shown (no root page, or other navigation in progress) ends them at once, a
    /// confirmation then answering false.
    /// </summary>
    public class AlertService : IAlertService
    {
        public async void DisplayAlert(string message, string title = null)
        {
            try
            {
                await DisplayAlertAsync(message, title);
            }
            catch (Exception e)
            {
                Logging.LogError("Unable to display alert", e);
            }
        }

        public async Task DisplayAlertAsync(string message, string title = null)
        {
            var modal = new SimpleModal(Compose(message, title), LocalizationService.GetText("OK"));
            if (await ShowAsync(modal))
                await modal.DismissedTask;
        }

        public async Task<bool> DisplayConfirmationAsync(string message, string title = null, string accept = null, string cancel = null)
        {
            var modal = new ConfirmationModal(Compose(message, title), accept ?? LocalizationService.GetText("OK"), cancel ?? LocalizationService.GetText("Cancel"));
            return await ShowAsync(modal) && await modal.ResultTask;
        }

        private static string Compose(string message, string title)
        {
            return string.IsNullOrEmpty(title) ? message : title + Environment.NewLine + message;
        }

        private static async Task<bool> ShowAsync(DialogPage dialog)
        {
            var host = PageFlowManager.RootPage;
            if (host == null)
                return false;

            await host.DisplayDialogAsync(dialog);
            return host.CurrentDialog == dialog;
        }
    }
}
