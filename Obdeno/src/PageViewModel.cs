using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Base of the screen models. Its page hands it every lifecycle step; on each appearing the
    /// screen name goes to analytics, and once the page is first pushed Initialize runs after the
    /// navigation step has finished.
    /// </summary>
    public abstract class PageViewModel : ViewModelBase
    {
        private bool _isBusy;
        private bool _isInitializeStarted;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Name reported to analytics when the screen appears.
        /// </summary>
        protected virtual string ScreenName => GetType().Name;

        protected IActionSheetService ActionSheetService => AppContainer.Resolve<IActionSheetService>();

        /// <summary>
        /// Loads the screen's content; the base only clears IsBusy.
        /// </summary>
        protected virtual Task Initialize()
        {
            IsBusy = false;
            return Task.CompletedTask;
        }

        protected internal virtual Task OnPushed()
        {
            if (!_isInitializeStarted)
            {
                _isInitializeStarted = true;
                // Run after the navigation that shows the page has ended, so Initialize may
                // navigate itself (a push or pop made while that navigation runs would be dropped).
                Device.BeginInvokeOnMainThread(RunInitialize);
            }

            return Task.CompletedTask;
        }

        protected internal virtual Task OnAppearing()
        {
            AnalyticsTracker.TrackScreenView(ScreenName);
            return Task.CompletedTask;
        }

        protected internal virtual Task OnAppeared() => Task.CompletedTask;

        protected internal virtual Task OnDisappearing() => Task.CompletedTask;

        protected internal virtual Task OnDisappeared() => Task.CompletedTask;

        protected internal virtual Task OnPopped() => Task.CompletedTask;

        protected internal virtual Task OnNetworkReconnected() => Task.CompletedTask;

        /// <summary>
        /// Logs the exception and shows the message as an alert.
        /// </summary>
        protected void HandleException(string message, Exception exception)
        {
            App.HandleException(message, exception);
        }

        protected Task HandleWebException(WebException exception)
        {
            return App.HandleWebException(exception);
        }

        private async void RunInitialize()
        {
            try
            {
                await Initialize();
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }
    }
}
