/*
 * Extends the Xamarin.Forms web view with a loading flag that notifies bindings only when its
 * value actually changes, and with a helper that logs a load error and shows the user a localized
 * alert from the container-resolved alert service.
 */
using Xamarin.Forms;

namespace Obdeno.Airship
{
    public class WebView : Xamarin.Forms.WebView
    {
        bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;

            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        public void ShowLoadError(string error)
        {
            // The raw error text goes only to the log; the user sees the generic localized
            // message.
            Logging.LogError(error, null);
            AlertService.DisplayAlert(LocalizationService.GetText("UnableToLoadMessage"), null);
        }
    }
}
