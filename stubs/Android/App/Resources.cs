// Stand-in for Android.Content.Res.Resources: the activity's resources, of which only the display metrics are read.
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Display metrics come from the host's screen settings.
    /// </summary>
    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            WidthPixels = AndroidHost.WidthPixels,
            HeightPixels = AndroidHost.HeightPixels,
            Density = AndroidHost.Density
        };
    }
}
