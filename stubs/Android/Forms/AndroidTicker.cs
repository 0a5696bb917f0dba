// Stand-in for Xamarin.Forms.Platform.Android's AndroidTicker: drives animations.
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// There are no frames to draw, so every animation jumps to its end on the next main-thread
    /// message: awaiting LayoutTo, FadeTo and the like completes at once with the final values.
    /// Animations started meanwhile are finished on the following message.
    /// </summary>
    internal class AndroidTicker : Ticker
    {
        private readonly Looper _looper;
        private bool _running;

        public AndroidTicker(Looper looper)
        {
            _looper = looper;
        }

        protected override void EnableTimer()
        {
            _running = true;
            _looper.Post(Tick);
        }

        protected override void DisableTimer()
        {
            _running = false;
        }

        private void Tick()
        {
            if (!_running) return;
            SendFinish();
            if (_running) _looper.Post(Tick);
        }
    }
}
