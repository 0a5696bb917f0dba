/*
 * Shows a message and image over a tinted background and closes itself as a modal when its view
 * model raises CancelRequested. The tap recognizer is bound to the view model's PageTappedCommand.
 */
using System;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Short message with an image, shown as a modal (NavigationService.ShowMessage); a tap
    /// anywhere closes it.
    /// </summary>
    public class MessagePage : BaseContentPage<MessagePageViewModel>
    {
        public MessagePage(string message, string image)
        {
            ViewModel = new MessagePageViewModel(message, image);
            // The handler is attached before any binding is set, so a cancel request raised while
            // the page is shown pops it.
            ViewModel.CancelRequested += OnCancelRequested;
            BackgroundColor = Colors.MESSAGE_BOX_BACKGROUND;

            var imageView = new Image();
            imageView.SetBinding(Image.SourceProperty, nameof(MessagePageViewModel.Image));

            var messageLabel = new Label { TextColor = Colors.BRAND_WHITE, HorizontalTextAlignment = TextAlignment.Center };
            messageLabel.SetBinding(Label.TextProperty, nameof(MessagePageViewModel.Message));

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MessagePageViewModel.PageTappedCommand));
            // The recognizer sits on the page itself, so a tap on the background counts as well as
            // a tap on the text or image.
            GestureRecognizers.Add(tap);

            // Position 0.5, 0.5 is proportional, so the stack is centred; width 1 is proportional,
            // so it spans the page; height -1 is AbsoluteLayout.AutoSize, so it sizes to its
            // content.
            Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { imageView, messageLabel }
            }, new Rectangle(0.5, 0.5, 1, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        }

        private async void OnCancelRequested(object sender, EventArgs args)
        {
            try
            {
                await NavService.PopModalAsync();
            }
            catch (Exception e)
            {
                // The handler is async void, so a failed pop is reported here rather than left to
                // escape.
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }
    }
}
