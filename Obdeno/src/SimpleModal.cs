/*
 * Builds a one-button dialog in code and binds its label and button to the view model. The popped
 * hook completes DismissedTask so callers can await the end of the dialog.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Dialog with a message and one button that closes it. DismissedTask completes once the
    /// dialog is gone, however it was closed.
    /// </summary>
    public class SimpleModal : DialogPage<SimpleModalViewModel>
    {
        /// <summary>
        /// Used only as a signal; its bool result carries no meaning.
        /// </summary>
        private readonly TaskCompletionSource<bool> _dismissed = new TaskCompletionSource<bool>();

        public SimpleModal(string message, string buttonText)
        {
            ViewModel = new SimpleModalViewModel(message, buttonText);

            var messageLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            // nameof keeps each binding path equal to the view model's property name.
            messageLabel.SetBinding(Label.TextProperty, nameof(SimpleModalViewModel.Message));

            var button = new Button();
            button.SetBinding(Button.TextProperty, nameof(SimpleModalViewModel.ButtonText));
            button.SetBinding(Button.CommandProperty, nameof(SimpleModalViewModel.ButtonTappedCommand));

            // The proportional bounds 0, 0, 1, 1 with AbsoluteLayoutFlags.All make the stack fill
            // the whole dialog.
            Children.Add(new StackLayout { Padding = 20, Children = { messageLabel, button } }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        public Task DismissedTask => _dismissed.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Runs after the base hook has finished, and TrySetResult leaves the task unchanged on
            // a later pop.
            _dismissed.TrySetResult(true);
        }
    }
}
