/*
 * Shows modal dialog pages on PageFlowManager.RootPage. For dialogs that produce an answer, it
 * returns the page's own result task after the display call completes. Every display, dismiss and
 * cancel call goes through RootPage and does nothing when it is null, and CanDismissDialogAsync
 * then answers false.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public class DialogService : IDialogService
    {
        public async Task DisplaySimpleDialogAsync(string message, string buttonText = null)
        {
            // A null button text falls back to the localized OK label.
            var modal = new SimpleModal(message, buttonText ?? LocalizationService.GetText("OK"));
            await DisplayDialogAsync(modal);
        }

        /// <summary>
        /// Display is awaited first, then the page's ResultTask gives the user's answer, and the
        /// other methods that return a result follow the same two steps.
        /// </summary>
        public async Task<bool> DisplayChangeRegionWarningDialog()
        {
            var page = new ChangeRegionWarningDialogPage();
            await DisplayDialogAsync(page);
            return await page.ResultTask;
        }

        public async Task DisplayProductNoLongerAvailableDialog()
        {
            var productUnavailablePage = new ProductNoLongerAvailablePage();
            // Passes false for outside-tap dismissal, unlike most dialogs here, which keep the
            // default of true.
            await DisplayDialogAsync(productUnavailablePage, true, false);
        }

        public async Task DisplayForceAppUpdatePage()
        {
            var page = new ForceAppUpdatePage();
            // Same settings as the unavailable-product dialog, with outside-tap dismissal turned
            // off.
            await DisplayDialogAsync(page, true, false);
        }

        public async Task PresentOptionsMenu(MyBagPageViewModel viewModel, double topRightX, double topRightY)
        {
            var page = new MyBagOptionsMenu(topRightX, topRightY)
            {
                BindingContext = viewModel,
            };
            // Shown without animation, placed by the given top-right coordinates and bound to the
            // bag view model.
            await DisplayDialogAsync(page, animated: false, hasOutsideTapDismiss: true);
        }

        public async Task<AuthResult> DisplayAuthenticationPage(AuthenticationContext context = AuthenticationContext.Unspecified)
        {
            var page = new AuthenticationPage(context);
            await DisplayDialogAsync(page);
            return await page.AuthenticationTask;
        }

        public async Task<bool> PresentDeletePaymentConfirmationDialog(Payment payment)
        {
            var page = new DeletePaymentConfirmationPage(payment);
            await DisplayDialogAsync(page);
            return await page.ResultTask;
        }

        public async Task<string> PresentNotifyMeDialog()
        {
            var page = new NotifyMePage();
            await DisplayDialogAsync(page);
            return await page.ResultTask;
        }

        public async Task PresentNotifyMeConfirmationDialog(string email)
        {
            var page = new NotifyMeConfirmationPage(email);
            await DisplayDialogAsync(page);
        }

        public async Task DismissDialogAsync(bool animated = true)
        {
            if (PageFlowManager.RootPage != null)
                await PageFlowManager.RootPage.DismissDialogAsync(animated);
        }

        public async Task<bool> CanDismissDialogAsync()
        {
            if (PageFlowManager.RootPage != null)
                return await PageFlowManager.RootPage.CanDismissDialogAsync();

            // With no root page there is no dialog to dismiss, so the answer is false.
            return await Task.FromResult(false);
        }

        public async Task CancelDialogAsync()
        {
            if (PageFlowManager.RootPage != null)
                await PageFlowManager.RootPage.CancelDialogAsync();
        }

        /// <summary>
        /// Defaults to animated display with outside-tap dismissal, so callers override only what
        /// differs.
        /// </summary>
        private async Task DisplayDialogAsync(DialogPage page,
            bool animated = true,
            bool hasOutsideTapDismiss = true)
        {
            if (PageFlowManager.RootPage != null)
                await PageFlowManager.RootPage.DisplayDialogAsync(page, animated, hasOutsideTapDismiss);
        }
    }
}
