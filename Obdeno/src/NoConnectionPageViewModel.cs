using System;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Shown while the device is offline. Once the internet is back, onReconnected runs (when
    /// given) and ReconnectTask completes with true; the caller then closes the page.
    /// </summary>
    public class NoConnectionPageViewModel : PageViewModel
    {
        /// <summary>
        /// How often the connection is checked again.
        /// </summary>
        private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromSeconds(2);

        private readonly Func<Task> _onReconnected;
        private readonly TaskCompletionSource<bool> _reconnectSource = new TaskCompletionSource<bool>();

        public NoConnectionPageViewModel(Func<Task> onReconnected)
        {
            _onReconnected = onReconnected;
        }

        protected override string ScreenName => "No Connection";

        public Task<bool> ReconnectTask => _reconnectSource.Task;

        public string Message => Localized["NoInternetConnectionInstructions"];

        protected override async Task Initialize()
        {
            await base.Initialize();

            while (!Platform.IsInternetAvailable)
            {
                await Task.Delay(CHECK_INTERVAL);
            }

            try
            {
                if (_onReconnected != null)
                {
                    await _onReconnected();
                }
            }
            finally
            {
                // Completed even when onReconnected fails, so the page never stays up for good.
                _reconnectSource.TrySetResult(true);
            }
        }
    }
}
