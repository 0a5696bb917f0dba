using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Language choice for a country. SelectLanguageTask completes with the language tapped, or
    /// with IsBack when the shopper goes back to the country choice (offered outside rapid
    /// onboarding).
    /// </summary>
    public class SelectLanguagePageViewModel : PageViewModel
    {
        private readonly TaskCompletionSource<SelectLanguageResult> _resultSource = new TaskCompletionSource<SelectLanguageResult>();

        public SelectLanguagePageViewModel(Country country, bool isRapidOnboarding)
        {
            Country = country;
            IsBackVisible = !isRapidOnboarding;
        }

        protected override string ScreenName => "Select Language";

        public Task<SelectLanguageResult> SelectLanguageTask => _resultSource.Task;

        public Country Country { get; private set; }

        public string CountryName => Country?.Name;

        public string FlagImage => Country?.FlagImage;

        public IEnumerable<Language> Languages => Country?.Languages;

        public bool IsBackVisible { get; private set; }

        public ICommand SelectLanguageCommand => new Command<Language>(language =>
        {
            if (language != null)
            {
                _resultSource.TrySetResult(new SelectLanguageResult { Language = language });
            }
        });

        public ICommand BackCommand => new Command(() => _resultSource.TrySetResult(new SelectLanguageResult { IsBack = true }));

        /// <summary>
        /// A page popped before a choice (for example with the back button) counts as Back, so
        /// the flow returns to the country choice instead of waiting for good.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            _resultSource.TrySetResult(new SelectLanguageResult { IsBack = true });
            await base.OnPopped();
        }
    }
}
