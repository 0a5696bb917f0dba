using System;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Dialog telling that the product on the open product page can no longer be had; its OK
    /// button closes the dialog and goes back from the product page. It cannot be tapped away
    /// (DialogService shows it without outside-tap dismissal).
    /// </summary>
    public class ProductNoLongerAvailablePage : DialogPage
    {
        public ProductNoLongerAvailablePage()
        {
            DialogPageViewModel = new DialogPageViewModel();
            BindingContext = DialogPageViewModel;

            Children.Add(new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new Label { Text = LocalizationService.GetText("ContentIsNoLongerAvailable"), HorizontalTextAlignment = TextAlignment.Center },
                    new Button { Text = LocalizationService.GetText("OK"), Command = new Command(Close) }
                }
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        private async void Close()
        {
            try
            {
                await DialogPageViewModel.CancelAsync();
                await NavService.PopPageAsync();
            }
            catch (Exception e)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }
    }
}
