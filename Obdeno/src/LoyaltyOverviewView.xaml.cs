/*
 * Draws the loyalty overview with SkiaSharp: a black rounded card background and a double progress
 * ring, with the view model as BindingContext. The view model's UserUpdated event invalidates both
 * canvases, which makes SkiaSharp call the paint handlers again so the rings reflect the new
 * points, spend and level. The outer ring shows earned points toward a reward and the inner ring
 * shows spend toward the next level. All insets and stroke widths are fractions of the canvas
 * width.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Obdeno
{
    /// <summary>
    /// Loyalty overview view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyOverviewView : ContentView
    {
        LoyaltyOverviewViewModel _viewModel;

        public LoyaltyOverviewView()
        {
            InitializeComponent();

            _viewModel = new LoyaltyOverviewViewModel();
            BindingContext = _viewModel;

            _viewModel.UserUpdated += RefreshCanvas;
        }

        void RefreshCanvas(object sender, EventArgs args)
        {
            cardCanvas.InvalidateSurface();
            circleCanvas.InvalidateSurface();
        }

        void OnCanvasViewPaintProgress(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            // For a 1000-pixel-wide canvas, the outer stroke is 50 wide on an oval inset 43, and
            // the inner stroke is 13 wide on an oval inset 93.
            float basicPadding = info.Width * 0.05f;

            float rimOffset = info.Width * 0.043f;

            var rimRect = new SKRect(rimOffset, rimOffset, info.Width - rimOffset, info.Height - rimOffset);

            DrawCircle(canvas, "#2f2f2f", basicPadding, rimRect);

            float progressTowardNextReward = GetProgressTowardNextReward();

            // The full track circle is drawn first so that the progress arc paints over it; the
            // sweep is the progress fraction times 360 degrees.
            DrawArc(canvas, "#eb3b37", basicPadding, rimRect, progressTowardNextReward * 360);

            float borderPadding = info.Width * 0.013f;

            var borderOffset = basicPadding + rimOffset;

            var borderRect = new SKRect(borderOffset, borderOffset, (info.Width - borderOffset),
                (info.Height - borderOffset));

            // Levels 0 and 1 draw the inner track in the outer track's color, and level 2 draws it
            // in the inner arc's color. Any other index draws no inner track.
            if (_viewModel.CurrentLevelIndex == 0)
            {
                DrawCircle(canvas, "#2f2f2f", borderPadding, borderRect);
            }
            else if (_viewModel.CurrentLevelIndex == 1)
            {
                DrawCircle(canvas, "#2f2f2f", borderPadding, borderRect);
            }
            else if (_viewModel.CurrentLevelIndex == 2)
            {
                DrawCircle(canvas, "#D7BC83", borderPadding, borderRect);
            }

            float progressTowardNextLevel = GetProgressTowardNextLevel();

            DrawArc(canvas, "#D7BC83", borderPadding, borderRect, progressTowardNextLevel * 360);
        }

        void DrawCircle(SKCanvas canvas, string color, float width, SKRect rect)
        {
            using var skPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.FromHex(color).ToSKColor(),
                StrokeWidth = width,
                IsAntialias = true
            };

            canvas.DrawOval(rect, skPaint);
        }

        void DrawArc(SKCanvas canvas, string color, float width, SKRect rect, float angle)
        {
            using var skPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.FromHex(color).ToSKColor(),
                StrokeWidth = width,
                IsAntialias = true
            };

            using (SKPath path = new SKPath())
            {
                // A start angle of 270 degrees is the top of the oval, because Skia measures
                // angles clockwise from the positive x-axis with y pointing down. The sweep runs
                // clockwise from there, so half progress reaches the bottom.
                path.AddArc(rect, 270, angle);
                canvas.DrawPath(path, skPaint);
            }
        }

        float GetProgressTowardNextReward()
        {
            // EarnedPoints is a string that is parsed twice, and a non-numeric value makes
            // int.Parse throw. A full reward is 200 points, so 50 points gives 0.25, a quarter of
            // the ring; null, zero or a negative value gives no arc.
            if (_viewModel.EarnedPoints != null && int.Parse(_viewModel.EarnedPoints) > 0)
            {
                return int.Parse(_viewModel.EarnedPoints) / 200f;
            }
            return 0f;
        }

        float GetProgressTowardNextLevel()
        {
            // Spend is measured against 500, so 250 gives 0.5, a half ring. At level index 2 or
            // above the result is always 0, so the inner ring shows only its track.
            if (_viewModel.TransactionAmount > 0 && _viewModel.CurrentLevelIndex < 2)
            {
                return _viewModel.TransactionAmount / 500f;
            }
            return 0f;
        }

        void OnCanvasViewPaintCard(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            canvas.Clear();

            // The card fills the whole canvas, with its corner radius scaled like the other layout
            // heights.
            var rectangle = SKRect.Create(args.Info.Size);
            var cornersRadius = (float)VisualDesign.ScaleHeight(60);

            using var skPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Color.Black.ToSKColor()
            };

            surface.Canvas.DrawRoundRect(rectangle, cornersRadius, cornersRadius, skPaint);
        }
    }
}
