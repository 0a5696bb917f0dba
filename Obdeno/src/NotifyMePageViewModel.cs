using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Email step of a back-in-stock request (NotifyMePage). ResultTask completes with the email
    /// on Submit, which leaves the dialog open for the caller to dismiss, or with null when the
    /// dialog is closed without one. An invalid email is flagged in the dialog itself, since an
    /// alert would replace the dialog.
    /// </summary>
    public class NotifyMePageViewModel : DialogPageViewModel
    {
        private readonly TaskCompletionSource<string> _resultSource = new TaskCompletionSource<string>();
        private string _email;
        private bool _isEmailInvalid;

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public bool IsEmailInvalid
        {
            get => _isEmailInvalid;
            set => SetProperty(ref _isEmailInvalid, value);
        }

        public ICommand SubmitCommand => new Command(Submit);

        public Task<string> ResultTask => _resultSource.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            _resultSource.TrySetResult(null);
        }

        private void Submit()
        {
            IsEmailInvalid = !EmailValidator.IsValid(Email);
            if (!IsEmailInvalid)
                _resultSource.TrySetResult(Email);
        }
    }
}
