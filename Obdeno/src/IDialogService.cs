/*
 * Dialog contract for alerts, warnings, an options menu, authentication, notify-me prompts and
 * forced updates; result-bearing methods return what the user chose.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IDialogService
    {
        Task DisplaySimpleDialogAsync(string message, string buttonText = null);
        Task<bool> DisplayChangeRegionWarningDialog();
        Task DisplayProductNoLongerAvailableDialog();
        Task DisplayForceAppUpdatePage();
        /// <summary>
        /// topRightX and topRightY locate the top-right point for the menu, in double coordinates.
        /// </summary>
        Task PresentOptionsMenu(MyBagPageViewModel viewModel, double topRightX, double topRightY);
        /// <summary>
        /// Context defaults to Unspecified, whose localization key is AuthenticationMessage.
        /// </summary>
        Task<AuthResult> DisplayAuthenticationPage(AuthenticationContext context = AuthenticationContext.Unspecified);
        Task<bool> PresentDeletePaymentConfirmationDialog(Payment payment);
        Task<string> PresentNotifyMeDialog();
        Task PresentNotifyMeConfirmationDialog(string email);
        Task DismissDialogAsync(bool animated = true);
        Task<bool> CanDismissDialogAsync();
        Task CancelDialogAsync();
    }
}
