using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Dialog with a message, an accept button and a cancel button. ResultTask completes with
    /// true when accept closed it and false when it was closed any other way (cancel button, a
    /// tap outside, back).
    /// </summary>
    public class ConfirmationModal : DialogPage
    {
        private readonly TaskCompletionSource<bool> _result = new TaskCompletionSource<bool>();

        public ConfirmationModal(string message, string accept, string cancel)
        {
            DialogPageViewModel = new DialogPageViewModel();
            BindingContext = DialogPageViewModel;

            var acceptButton = new Button { Text = accept, Command = new Command(Accept) };
            var cancelButton = new Button { Text = cancel };
            cancelButton.SetBinding(Button.CommandProperty, nameof(DialogPageViewModel.CancelCommand));

            Children.Add(new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = message, HorizontalTextAlignment = TextAlignment.Center }, acceptButton, cancelButton }
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        public Task<bool> ResultTask => _result.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            _result.TrySetResult(false);
        }

        private async void Accept()
        {
            _result.TrySetResult(true);
            await DialogPageViewModel.CancelAsync();
        }
    }
}
