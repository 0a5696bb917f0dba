using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Dialog warning before the country is changed (ChangeRegionDialogViewModel). ResultTask
    /// completes with true on Continue, false on Cancel or a tap outside the dialog.
    /// </summary>
    public class ChangeRegionWarningDialogPage : DialogPage<ChangeRegionDialogViewModel>
    {
        public ChangeRegionWarningDialogPage()
        {
            ViewModel = new ChangeRegionDialogViewModel();
        }

        public Task<bool> ResultTask => ViewModel.ResultTask;
    }
}
