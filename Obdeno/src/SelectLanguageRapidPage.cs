using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Language picker of the rapid (in-store link) onboarding: the language page without the
    /// way back to the country choice. Leaving the page without a choice picks the country's
    /// first language, since the rapid flow needs a language.
    /// </summary>
    public class SelectLanguageRapidPage : SelectLanguagePage
    {
        public SelectLanguageRapidPage(Country country) : base(new SelectLanguagePageViewModel(country, true))
        {
        }

        protected internal override Task OnPopped()
        {
            // Posted like the base's view-model step, and ahead of it, which would answer Back.
            Device.BeginInvokeOnMainThread(() => ViewModel.SelectLanguageCommand.Execute(ViewModel.Languages.First()));
            return base.OnPopped();
        }
    }
}
