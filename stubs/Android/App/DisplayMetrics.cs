// Stand-in for Android.Util.DisplayMetrics: the screen size in pixels and its density.
namespace Android.Util
{
    /// <summary>
    /// Density is pixels per dp, so the size in dp is WidthPixels / Density.
    /// </summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}
