using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Dialog asking for the email to tell when a coming-soon product arrives
    /// (DialogService.PresentNotifyMeDialog). ResultTask completes with the email, or null when
    /// the dialog is closed without one.
    /// </summary>
    public class NotifyMePage : DialogPage<NotifyMePageViewModel>
    {
        public NotifyMePage()
        {
            ViewModel = new NotifyMePageViewModel();
        }

        public Task<string> ResultTask => ViewModel.ResultTask;
    }
}
