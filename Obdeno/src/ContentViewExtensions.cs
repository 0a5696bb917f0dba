/*
 * Attached bindable properties that hold a ContentView's border colour and width. Their Get and
 * Set accessors follow the naming that XAML needs for attached properties.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Border of a ContentView, for the renderer to draw: its colour and width.
    /// </summary>
    public static class ContentViewExtensions
    {
        /// <summary>
        /// Defaults to Color.Default, and the width to 0, so a view that sets neither has no border
        /// values.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(ContentViewExtensions), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.CreateAttached("BorderWidth", typeof(double), typeof(ContentViewExtensions), 0d);

        /// <summary>
        /// Casts straight to Color, which holds because the property is created with typeof(Color)
        /// and a Color default.
        /// </summary>
        public static Color GetBorderColor(BindableObject bindable) => (Color)bindable.GetValue(BorderColorProperty);

        public static void SetBorderColor(BindableObject bindable, Color value) => bindable.SetValue(BorderColorProperty, value);

        public static double GetBorderWidth(BindableObject bindable) => (double)bindable.GetValue(BorderWidthProperty);

        public static void SetBorderWidth(BindableObject bindable, double value) => bindable.SetValue(BorderWidthProperty, value);
    }
}
