// Stand-in for SkiaSharp.Views.Forms: a canvas view that paints into an offscreen SkiaSharp raster surface.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// Each paint makes a raster surface of the view's size in pixels (100×100 before the view has
    /// a size) and raises PaintSurface on it; there is no screen to show the result on.
    /// </summary>
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            // Device.Info throws until the platform has set it; its backing field is null then.
            var scale = Device.info?.ScalingFactor ?? 1;
            var info = Width > 0 && Height > 0
                ? new SKImageInfo((int)Math.Ceiling(Width * scale), (int)Math.Ceiling(Height * scale))
                : new SKImageInfo(100, 100);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
