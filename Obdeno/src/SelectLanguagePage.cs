using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Language picker for a country (SelectLanguagePageViewModel). SelectLanguageTask completes
    /// with the language tapped, or with IsBack when the shopper goes back to the country choice
    /// or leaves the page.
    /// </summary>
    public class SelectLanguagePage : BaseContentPage<SelectLanguagePageViewModel>
    {
        public SelectLanguagePage(SelectLanguagePageViewModel viewModel)
        {
            HasSwipeBack = false;
            ViewModel = viewModel;
        }

        public Task<SelectLanguageResult> SelectLanguageTask => ViewModel.SelectLanguageTask;

        protected internal override Task OnPopped()
        {
            // Posted: the pop that calls this still holds the navigation lock, and on Back the
            // flow goes on at once to show the country page, which would be dropped.
            Device.BeginInvokeOnMainThread(async () => await base.OnPopped());
            return Task.CompletedTask;
        }
    }
}
