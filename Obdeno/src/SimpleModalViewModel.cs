/*
 * Shows a message with a single button, and tapping the button closes the dialog through the base
 * dialog's cancel path.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace Obdeno
{
    public class SimpleModalViewModel : DialogPageViewModel
    {
        string _message;
        string _buttonText;

        public SimpleModalViewModel(string message, string buttonText)
        {
            Message = message;
            ButtonText = buttonText;
        }

        public string Message
        {
            get => _message;
            set
            {
                SetProperty(ref _message, value);
            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                SetProperty(ref _buttonText, value);
            }
        }

        /// <summary>
        /// Builds a new Command on every read, and each one runs DismissDialog.
        /// </summary>
        public ICommand ButtonTappedCommand => new Command(DismissDialog);

        private async void DismissDialog()
        {
            await CancelAsync();
        }
    }
}
