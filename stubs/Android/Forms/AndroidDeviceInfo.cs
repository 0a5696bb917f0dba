// Stand-in for Xamarin.Forms.Platform.Android's AndroidDeviceInfo: the screen size Device.Info reports.
using Android.Util;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// A phone in portrait; scaled sizes are in dp.
    /// </summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        private readonly DisplayMetrics _metrics;

        public AndroidDeviceInfo(DisplayMetrics metrics)
        {
            _metrics = metrics;
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }
}
