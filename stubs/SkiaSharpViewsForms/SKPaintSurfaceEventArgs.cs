// Stand-in for SkiaSharp.Views.Forms: the arguments of SKCanvasView.PaintSurface.
using System;
using SkiaSharp;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// The surface to paint on and its size and format.
    /// </summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
